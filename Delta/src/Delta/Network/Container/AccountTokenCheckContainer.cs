/*
 * Builds the account/token_check form from the app version, device details, character and saved
 * account token, and parses the answer, whose __dat.enable tells whether that token is still
 * accepted.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// 保存したアカウントトークンが使えるかの確認(account/token_check)
	/// </summary>
	public class AccountTokenCheckContainer
	{
		public static AccountTokenCheckResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<AccountTokenCheckResponse>(json);
		}

		public static BaseRequestData GetRequestData(string app_version, int device_platform, string device_uuid, string character_uuid, string device_location, string account_token)
		{
			var data = new BaseRequestData();

			data.AddField("app_version", app_version);
			// device_platform is the only integer field; the rest are sent as text.
			data.AddField("device_platform", device_platform);
			data.AddField("device_uuid", device_uuid);
			data.AddField("character_uuid", character_uuid);
			data.AddField("device_location", device_location);
			data.AddField("account_token", account_token);

			return data;
		}
	}

	[Serializable]
	public class AccountTokenCheckResponse : BaseResponse
	{
		public AccountTokenCheckData __dat;
	}

	[Serializable]
	public class AccountTokenCheckData
	{
		public bool enable;		//!< トークンが有効か
	}
}
