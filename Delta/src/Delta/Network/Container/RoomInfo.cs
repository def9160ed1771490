using System;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルーム情報(room/info、ログインのdefaultRoom)
	/// </summary>
	[Serializable]
	public class RoomInfo
	{
		/// <summary>
		/// ulong, while the gimmick and mission requests take an int room ID. Narrowing drops
		/// values above int.MaxValue.
		/// </summary>
		public ulong roomId;					//!< ルームID
		public string roomUuid;					//!< ルームUUID
		public string roomName;					//!< ルーム名
		public string roomProfile;				//!< ルームの説明
		public int eventId;						//!< イベントID
		public int organizationId;				//!< 組織ID
		public string binaryCode;				//!< ワールドのバイナリコード
		public int binaryVersion;				//!< バイナリバージョン
		public int binarySize;					//!< バイナリサイズ
		public int characterId;					//!< オーナーのキャラクターID
		public CharacterData character;			//!< オーナー
		public int[] ownerCharacterIds;			//!< オーナー権限を持つキャラクターID
		public bool needPassword;				//!< 入室パスワードが必要か
		public string roomPassword;				//!< 入室パスワード
		public int roomJoinNum;					//!< 入室人数
		public int roomJoinRealNum;				//!< 実際の入室人数
		public int roomJoinMaxNum;				//!< 入室制限数
		public int nearDistance;				//!< 近いと判定される距離
		public int farDistance;					//!< 遠いと判定される距離
		public int conversationalDistance;		//!< 会話できる距離
		public int audibleDistance;				//!< 聞こえる距離
		public NearCastRange[] nearCastRanges;	//!< 人数ごとの近傍キャスト距離
		public StaffCharacter[] staffCharacters;	//!< スタッフ
		public string[] parallelCharacters;		//!< 並列ルームのスタッフのキャラクターUUID
	}

	/// <summary>
	/// 入室人数ごとの近傍キャスト距離のプリセット(距離は1/10単位)
	/// </summary>
	[Serializable]
	public class NearCastRange
	{
		/// <summary>
		/// Distances are in tenths, so 35 means 3.5.
		/// </summary>
		public int thresholdMin;				//!< この人数以上で使う
		public int nearCastRangeSmall;			//!< 近距離
		public int nearCastRangeMiddle3;		//!< 中距離
	}

	/// <summary>
	/// ルームのスタッフ(role, grade は StaffInfo.RoleId / GradeId の値)
	/// </summary>
	[Serializable]
	public class StaffCharacter
	{
		/// <summary>
		/// These are ints, to be compared with the StaffInfo RoleId and GradeId values.
		/// </summary>
		public int role;
		public int grade;
		public string uuid;
		public string name;
	}

	/// <summary>
	/// 並列ルーム1つの入室人数
	/// </summary>
	[Serializable]
	public class ParallelInfo
	{
		public int parallelNum;		//!< 並列番号
		public int joinNum;			//!< 入室人数
		public int joinRealNum;		//!< 実際の入室人数
		/// <summary>
		/// Left out of JSON, so this is always null right after parsing. Code that builds the list
		/// must set it.
		/// </summary>
		[NonSerialized]
		public UnityEngine.GameObject parallelObj;	//!< この並列ルームに結び付いたシーン上のオブジェクト(一覧に出すとき表示する)
	}
}
