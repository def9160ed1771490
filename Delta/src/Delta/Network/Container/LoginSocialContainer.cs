/*
 * Builds the social login request, which sends a social type and id along with the device
 * credentials. The reply is parsed into LoginSocialData, which repeats the PC login fields,
 * including the validation URL and expiry.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LoginSocialConainer {

		public const string URL = "login_social";

		/// <summary>
		/// Reads WebRequestManager.Instance.JsonText instead of taking JSON as a parameter, so call
		/// it while the manager holds this login's reply.
		/// </summary>
		public static LoginSocialResponse GetResponse()
		{
			return JsonUtility.FromJson<LoginSocialResponse>(WebRequestManager.Instance.JsonText);
		}

		public static BaseRequestData GetRequestData(string devicePassword, string deviceLocation, string socialType, string socialId)
		{
			var data = new BaseRequestData();
			
			data.AddField("device_password", devicePassword);
			data.AddField("device_location", deviceLocation);
			data.AddField("social_type", socialType);
			data.AddField("social_id", socialId);
			return data;
		}
	}
	[Serializable]
	public class LoginSocialResponse : BaseResponse 
	{
		public LoginSocialData __dat;
	}

	[Serializable]
	public class LoginSocialData
	{
		
		/// <summary>
		/// Computed from characterUuid on each read, so a null or empty UUID gives false. As a
		/// property, it is not read or written by JsonUtility.
		/// </summary>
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
