/*
 * Sends the user's edited name, profile and comment as three string fields and reads the reply as
 * plain BaseResponse with no payload.
 */
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// プロフィールの編集(profile/edit)
	/// </summary>
	public class ProfileEditContainer
	{
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		public static BaseRequestData GetRequestData(string name, string profile, string comment)
		{
			var data = new BaseRequestData();
			data.AddField("name", name);
			data.AddField("profile", profile);
			data.AddField("comment", comment);
			return data;
		}
	}
}
