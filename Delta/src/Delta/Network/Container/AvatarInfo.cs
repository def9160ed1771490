using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// アバター(アップロード・購入・公開アバター、VRoidのモデル)の情報
	/// </summary>
	[Serializable]
	public class AvatarInfo
	{
		public int binaryId;			//!< バイナリID
		public string characterId;		//!< 作者のキャラクターID(VRoidではキャラクターモデルID)
		/// <summary>
		/// This starts as "" so a new instance never holds null here, and VRoid models keep it
		/// empty.
		/// </summary>
		public string binaryCode = "";	//!< バイナリコード(VRoidのモデルは空)
		public int binaryVersion;		//!< バイナリバージョン
		public string binaryName;		//!< アバター名
		public string binaryProfile;	//!< アバターの説明
		public string binaryHash;		//!< バイナリのハッシュ
		public string binaryPath;		//!< バイナリパス
		public int avatarType;			//!< PopupAvatarListView.AvatarType の値
		public string publicGrade;		//!< 提供対象権限
		public string publicStarted;	//!< 提供開始日時
		public string publicEnded;		//!< 提供終了日時
		public int tradePrice;			//!< 価格
		public string tradeStarted;		//!< 販売開始日時
		public string tradeEnded;		//!< 販売終了日時
		public string created;			//!< 登録日時
		public string modified;			//!< 最終更新日時
		public bool isOfficialAvatar;	//!< 公式アバターか
		/// <summary>
		/// These three flags start true, so movement is allowed unless a field is set false.
		/// </summary>
		public bool isCanMove = true;	//!< 移動できる
		public bool isCanJump = true;	//!< ジャンプできる
		public bool isCanRotate = true;	//!< 回転できる
	}
}
