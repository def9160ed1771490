namespace Delta.Network.RealTime
{
    /// <summary>
    /// テキストチャットに付いたコマンド (RTLogManager.GetRTLogCommandId)
    /// </summary>
    public enum RTLogCommandId
    {
        None,
        All,
    }
}
