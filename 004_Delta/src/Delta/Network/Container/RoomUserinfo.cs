using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームに参加しているユーザー1人の情報
	/// </summary>
	[Serializable]
	public class RoomUserinfo
	{
		public int characterId;
		public string characterUuid;
		public string name;
		public string gender;
		public string profile;
		public string userIcon;
		/// <summary>
		/// 使用中のアバターのバイナリコード
		/// </summary>
		public string avatarBinaryCode;
		/// <summary>
		/// ルームのオーナーか
		/// </summary>
		public bool isOwner;
		/// <summary>
		/// 運営側のユーザーか
		/// </summary>
		public bool isInternalUser;
		/// <summary>
		/// 自分がブロックしているか
		/// </summary>
		public bool isBlocked;
		public bool isOnline;
		/// <summary>
		/// 公式ユーザーか
		/// </summary>
		public bool isOfficial;
	}
}
