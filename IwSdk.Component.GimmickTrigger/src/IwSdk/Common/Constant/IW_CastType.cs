namespace IwSdk.Common.Constant
{
    /// <summary>
    /// How far a gimmick's actions are sent: kept on this client (Local), or sent to the other
    /// players (Broadcast). The callers name the two under several spellings; each spelling is
    /// the same value as the one it means (NeedCast tests LOCAL after OnEnable set LOCAL_ONLY, and
    /// every Send passes "CastType == X" as its broadcast flag).
    /// </summary>
    public enum IW_CastType
    {
        Local,
        Broadcast,

        LOCAL = Local,
        LOCAL_ONLY = Local,
        GIMMICK_CAST_TYPE_SELF = Local,

        Broad = Broadcast,
        eBroadCast = Broadcast,
        Cluster = Broadcast,
        Multi = Broadcast,
        Player = Broadcast,
        LEAD_PLAYER = Broadcast,
        NetworkWithFlush = Broadcast,
        ONLY_AL = Broadcast,
        BINARY = Broadcast,
    }
}
