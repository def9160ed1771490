namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Format of a downloaded binary, as IW_BinaryConstant tells it from the bytes.
    /// </summary>
    public enum FileType
    {
        None,
        UnityAssetBundle,
        IWBundle,
        CryptedVRM,
        AdaptedIWBundle,
    }
}
