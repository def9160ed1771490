namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Platform a world was built for; a world keeps a build date for each.
    /// </summary>
    public enum PlatformId
    {
        Generic = 0,
        EditorVRC,
    }
}
