namespace IwSdk.Common.Constant
{
    /// <summary>
    /// How far a gimmick's actions are sent: kept on this client, or sent to other players.
    /// </summary>
    public enum IW_CastType
    {
        Local,
        LOCAL,
        LOCAL_ONLY,
        GIMMICK_CAST_TYPE_SELF,
        Player,
        LEAD_PLAYER,
        Multi,
        Cluster,
        Broadcast,
        Broad,
        eBroadCast,
        NetworkWithFlush,
        ONLY_AL,
        BINARY,
    }
}
