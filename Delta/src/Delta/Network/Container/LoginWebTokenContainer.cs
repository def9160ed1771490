/*
 * Builds the web-token login request from the device password, device location and a web token,
 * and parses the reply into LoginWebTokenData. That type carries the same login and validation
 * fields as the PC and social results but has no isLoginPass property, so success is not derived
 * here.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LoginWebTokenContainer {

		public const string URL = "login_web_token";

		/// <summary>
		/// Reads WebRequestManager.Instance.JsonText instead of taking JSON, so call it while the
		/// manager holds this login's reply.
		/// </summary>
		public static LoginWebTokenResponse GetResponse()
		{
			return JsonUtility.FromJson<LoginWebTokenResponse>(WebRequestManager.Instance.JsonText);
		}

		public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string webToken)
		{
			var data = new BaseRequestData();

			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			data.AddField("web_token", webToken);
			return data;
		}
	}
	[Serializable]
	public class LoginWebTokenResponse : BaseResponse 
	{
		public LoginWebTokenData __dat;
	}

	[Serializable]
	public class LoginWebTokenData
	{
		public string characterUuid;//キャラクターUUID
		public string accountToken;//ログイントークン
		public RoomInfo defaultRoom;
		public AvatarInfo originalAvatar;
		public int defaultAvatarSlotNo;
		public Delta.Network.Container.DefaultAvatarContainer.Data defaultAvatarInfo;
		public int characterId;
		public ulong accessKey;
		public string accountMail;
		public int accountGrade;
		public bool isMaintenanceAccount;
		public int nearDistance;
		public int farDistance;
		public string validateUrl = "";
		public string validateExprire = "";
	}
}
