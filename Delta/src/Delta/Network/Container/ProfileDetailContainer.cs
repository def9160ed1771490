/*
 * Requests another character's profile detail by target_character_uuid and parses the reply. The
 * reply holds the character, the room they are in, and business-card fields such as name, email,
 * company, department and position. The room field reuses RoomInfo, the same type the room info
 * call returns.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// プロフィール詳細(profile/detail)
	/// </summary>
	public class ProfileDetailContainer
	{
		public static ProfileDetailResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<ProfileDetailResponse>(json);
		}

		public static BaseRequestData GetRequestData(string target_character_uuid)
		{
			var data = new BaseRequestData();
			data.AddField("target_character_uuid", target_character_uuid);
			return data;
		}
	}

	[Serializable]
	public class ProfileDetailResponse : BaseResponse
	{
		public ProfileDetailData __dat;
	}

	/// <summary>
	/// キャラクターと名刺(ビジネス情報)
	/// </summary>
	[Serializable]
	public class ProfileDetailData
	{
		public CharacterData character;
		public RoomInfo room;			//!< いるルーム
		public string firstName;		//!< 名
		public string lastName;			//!< 姓
		public string email;			//!< メールアドレス
		public string company;			//!< 会社名
		public string department;		//!< 部署
		public string position;			//!< 役職
	}
}
