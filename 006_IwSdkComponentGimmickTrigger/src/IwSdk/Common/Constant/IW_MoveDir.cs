namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Direction the local avatar is moving in; STOP when it stands still.
    /// </summary>
    public enum IW_MoveDir
    {
        STOP,
        FORWARD,
        BACK,
        LEFT,
        RIGHT,
    }
}
