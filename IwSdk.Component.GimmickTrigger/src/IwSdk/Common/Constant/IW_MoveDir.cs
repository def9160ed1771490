namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Values of the avatar animator's MoveDir parameter; STOP while the avatar stands still.
    /// </summary>
    public static class IW_MoveDir
    {
        public const int STOP = 0;
    }
}
