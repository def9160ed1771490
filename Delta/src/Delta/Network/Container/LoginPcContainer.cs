/*
 * Builds the PC login request, which sends an account name and password along with the device
 * credentials, and parses the reply. LoginPcData repeats the LoginData fields and adds a
 * validation URL and an expiry string. isLoginPass reports success only when a non-empty character
 * UUID came back.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LoginPcContainer {

		public const string URL = "login_pc";

		/// <summary>
		/// Reads WebRequestManager.Instance.JsonText instead of taking JSON as a parameter, so call
		/// it while the manager holds this login's reply.
		/// </summary>
		public static LoginPcResponse GetResponse()
		{
			return JsonUtility.FromJson<LoginPcResponse>(WebRequestManager.Instance.JsonText);
		}

		public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string mailAddress, string password)
		{
			var data = new BaseRequestData();
			
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			// mailAddress is sent under account_name and password under account_password.
			data.AddField("account_name", mailAddress);
			data.AddField("account_password", password);
			return data;
		}
	}
	[Serializable]
	public class LoginPcResponse : BaseResponse 
	{
		public LoginPcData __dat;
	}

	[Serializable]
	public class LoginPcData
	{
		public bool isLoginPass { get { return !String.IsNullOrEmpty(characterUuid); }}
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
