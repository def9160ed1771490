/*
 * Parses the reply listing the avatars the user may use, split into uploaded, bought and public
 * arrays. The request carries no fields, since GetRequestData returns an empty BaseRequestData.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 自分が使えるアバターの一覧(my/avatar_list)
	/// </summary>
	public class MyAvatarListContainer
	{
		public static AvatarResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AvatarResponse>(json);
		}

		public static BaseRequestData GetRequestData()
		{
			return new BaseRequestData();
		}
	}

	[Serializable]
	public class AvatarResponse : BaseResponse
	{
		public AvatarListData __dat;
	}

	[Serializable]
	public class AvatarListData
	{
		public AvatarInfo[] uploadAvatars;	//!< アップロードしたアバター
		public AvatarInfo[] boughtAvatars;	//!< 購入したアバター
		public AvatarInfo[] publicAvatars;	//!< 公開アバター
	}
}
