using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class LastAvatarUpdateContainer : 
	MonoBehaviour {

		public const string URL = "my/last_avatar/update";

		public static LastAvatarUpdateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<LastAvatarUpdateResponse>(json);
		}

		/// <summary>
		/// The avatar code and its detail are sent as strings and stored against slot_no.
		/// </summary>
		public static BaseRequestData GetRequestData(string binary_avatar_code ,int slot_no, string binary_avatar_detail)
		{
			var data = new BaseRequestData();
			
			data.AddField("binary_avatar_code", binary_avatar_code);
			data.AddField("slot_no", slot_no);
			data.AddField("binary_avatar_detail", binary_avatar_detail);
			return data;
		}
	}

	[Serializable]
	public class LastAvatarUpdateResponse : BaseResponse 
	{
		public LastAvatarUpdateData __dat;
	}
	/// <summary>
	/// Empty on purpose, so the response parses even though no payload fields are read.
	/// </summary>
	[Serializable]
	public class LastAvatarUpdateData
	{
	}
	
}
