/*
 * Builds the token-based login request and parses its reply. The form sends the app version,
 * device platform, device UUID, character UUID, device location and a stored account token. The
 * reply reuses LoginData, so a token login yields the same character, room, avatar and account
 * fields as the device password login.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LoginAccountTokenContainer : 
	MonoBehaviour {

		public const string URL = "login_account_token";

		public static LoginAccountTokenResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<LoginAccountTokenResponse>(json);
		}

		public static BaseRequestData GetRequestData(string app_version, int device_platform, string device_uuid, string character_uuid, string device_location,string account_token)
		{
			var data = new BaseRequestData();
			
			data.AddField("app_version", app_version);
			data.AddField("device_platform", device_platform);
            data.AddField("device_uuid", device_uuid);
            data.AddField("character_uuid", character_uuid);
			data.AddField("device_location", device_location);
			data.AddField("account_token", account_token);
			
			return data;
		}
	}

	[Serializable]
	public class LoginAccountTokenResponse : BaseResponse 
	{
		public LoginData __dat;
	}
	
}
