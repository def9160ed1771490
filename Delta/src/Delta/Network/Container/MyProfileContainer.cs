/*
 * Fetches the user's own profile. The request is an empty BaseRequestData, and JsonUtility fills
 * MyProfileData with the name, profile text, comment, face-icon version and the paid and free
 * point balances.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 自分のプロフィール(my/profile)
	/// </summary>
	public class MyProfileContainer
	{
		public static MyProfileResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MyProfileResponse>(json);
		}

		public static BaseRequestData GetRequestData()
		{
			return new BaseRequestData();
		}
	}

	[Serializable]
	public class MyProfileResponse : BaseResponse
	{
		public MyProfileData __dat;
	}

	[Serializable]
	public class MyProfileData
	{
		public string accountName;		//!< 名前
		public string accountProfile;	//!< プロフィール
		public string accountComment;	//!< ひとこと
		public string faceIconVersion;	//!< 顔アイコンのバージョン
		public int payPoint;			//!< 有償ポイント
		public int freePoint;			//!< 無償ポイント
	}
}
