namespace Delta.Network.RealTime
{
    /// <summary>
    /// リアルタイムログが記録するコマンドの種類 (RTLogData.nearcast_type に入る)
    /// </summary>
    public enum CommandId : ushort
    {
        RCMD_MUN_TIP_EFFECT = 1,
        RCMD_QUEST_COMPLETE = 2,
    }
}
