namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Platforms a gimmick works on (bits); NONE means every platform.
    /// </summary>
    [System.Flags]
    public enum PlatformGimmickId
    {
        NONE = 0,
        PC = 1 << 0,
        VR = 1 << 1,
    }
}
