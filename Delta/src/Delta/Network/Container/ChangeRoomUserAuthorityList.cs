namespace Delta.Network.Container
{
    /// <summary>
    /// ルーム内のユーザーの権限
    /// </summary>
    public static class ChangeRoomUserAuthorityList
    {
        /// <summary>
        /// 権限の段階(ルームでの権限 IW_AuthorityType と大小で比べる)
        /// </summary>
        public enum RoomUserAuthorityFlag
        {
            /// <summary>特権(キャスター・モデレーター以上)</summary>
            特権 = (int)IwSdk.Common.Constant.IW_AuthorityType.MANAGER,
        }
    }
}
