/*
 * Builds the room_uuid form for the room user-list call and parses its JSON reply into
 * RoomUserListResponse, whose __dat carries the characterList array of RoomUserinfo entries.
 * JsonUtility fills only public fields whose names match the JSON keys, so renaming __dat or any
 * RoomUserinfo field stops that value from being read.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームの入室者一覧(room/user_list)
	/// </summary>
	public class RoomUserListContainer
	{
		public static RoomUserListResponse GetResponse(string json)
		{
			// Malformed JSON makes JsonUtility throw, while a key missing from the reply just
			// leaves its field at the default.
			return JsonUtility.FromJson<RoomUserListResponse>(json);
		}

		public static BaseRequestData GetRequestData(string room_uuid)
		{
			var data = new BaseRequestData();
			data.AddField("room_uuid", room_uuid);
			return data;
		}
	}

	[Serializable]
	public class RoomUserListResponse : BaseResponse
	{
		public RoomUserListData __dat;
	}

	[Serializable]
	public class RoomUserListData
	{
		public RoomUserinfo[] characterList;
	}

	/// <summary>
	/// ルームの入室者1人
	/// </summary>
	[Serializable]
	public class RoomUserinfo
	{
		public int characterId;				//!< キャラクターID
		public string characterUuid;		//!< キャラクターUUID
		public string name;					//!< 名前
		public string gender;				//!< 性別
		public string profile;				//!< プロフィール
		public string userIcon;				//!< アイコン
		public string avatarBinaryCode;		//!< アバターのバイナリコード
		public bool isOwner;				//!< ルームのオーナーか
		public bool isInternalUser;			//!< 内部ユーザーか
		public bool isBlocked;				//!< ブロックしているか
		public bool isOnline;				//!< オンラインか
		public bool isOfficial;				//!< 公式か
	}
}
