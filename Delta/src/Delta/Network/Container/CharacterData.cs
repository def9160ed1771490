using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// キャラクター(ユーザー)の情報(profile/detail、お気に入り一覧、ルームのオーナー)
	/// </summary>
	[Serializable]
	public class CharacterData
	{
		/// <summary>
		/// characterId is the numeric ID and characterUuid the string one, and requests in this
		/// folder send character_uuid.
		/// </summary>
		public int characterId;			//!< キャラクターID
		public string characterUuid;	//!< キャラクターUUID
		public string name;				//!< 名前
		public string profile;			//!< プロフィール
		public string comment;			//!< ひとこと
		public string avatarBinaryCode;	//!< アバターのバイナリコード
		public string avatarDetail;		//!< VRoidのアバター(キャラクターモデルID)
		public bool isBlocked;			//!< ブロックしているか
		public bool isMuted;			//!< ミュートしているか
		public int friendStatus;		//!< フレンド状態
		public int friendPublicStatus;	//!< フレンドの公開設定
	}
}
