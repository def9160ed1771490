namespace IwSdk.Common.Constant
{
    /// <summary>
    /// Which hand (VR controllers, pickups); Max is the count of hands.
    /// </summary>
    public enum HandType
    {
        L,
        R,
        Max,
        None = -1,
    }
}
