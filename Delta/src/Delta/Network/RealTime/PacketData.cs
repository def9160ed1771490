namespace Delta.Network.RealTime
{
    /// <summary>
    /// リアルタイムのパケットの情報
    /// </summary>
    public static class PacketData
    {
        /// <summary>
        /// リアルタイムログに記録する操作の種類 (RTLogData.nearcast_type に入る。CommandId と重ならない値にする)
        /// </summary>
        public enum OpCode : ushort
        {
            /// <summary>名刺交換の申請・成立</summary>
            OP_PROFILE_APPLY = 3,
            /// <summary>名刺交換の申請の受信</summary>
            OP_PROFILE_RECEIVE = 4,
        }
    }
}
