/*
 * Builds the device login request from the device password and location. It also defines
 * LoginData, the login result shape that the token login reuses. LoginData gathers the character
 * UUID, account token, default room and avatar, account details and two distance values.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LoginContainer : 
	MonoBehaviour {

		public const string URL = "login";

		public static LoginResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<LoginResponse>(json);
		}

		public static BaseRequestData GetRequestData(string device_password, string device_location)
		{
			var data = new BaseRequestData();
			
			data.AddField("device_password", device_password);
			data.AddField("device_location", device_location);
			return data;
		}
	}

	[Serializable]
	public class LoginResponse : BaseResponse 
	{
		public LoginData __dat;
	}

	[Serializable]
	public class LoginData
	{
		/// <summary>
		/// These two default to empty strings, while the other reference fields have no
		/// initializer.
		/// </summary>
		public string characterUuid = "";//キャラクターUUID
		public string accountToken =  "";//ログイントークン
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
	}
}
