namespace Delta.Network.RealTime
{
    /// <summary>
    /// リアルタイムログの種類
    /// Room, Guild and Private follow ClientReceiver.ChannelType in order, one above it
    /// (MunObjSync converts a chat channel with "+ 1").
    /// </summary>
    public enum RTLogType
    {
        Usual = 0,
        Room = 1,
        Guild = 2,
        Private = 3,
    }
}
