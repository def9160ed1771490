/*
 * Builds the room-scoped intercom info request and parses its reply into a list of intercoms. Each
 * intercom has a name, start and end time strings, and the UUIDs of its characters.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class IntercomInfoContainer : 
	MonoBehaviour {

		public const string URL = "intercom/info";

		public static IntercomResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<IntercomResponse>(json);
		}

		/// <summary>
		/// room_id is the only form field.
		/// </summary>
		public static BaseRequestData GetRequestData(int room_id)
		{
			var data = new BaseRequestData();
			
			data.AddField("room_id", room_id);
			return data;
		}
	}
	[Serializable]
	public class IntercomResponse : BaseResponse 
	{
		public IntercomInfoData __dat;
	}

	[Serializable]
	public class IntercomInfoData 
	{
		public Intercom[] intercomList;
	}
	[Serializable]
	public class Intercom 
	{
		public string intercomName = "";
		public string startTime = "";
		public string endTime = "";
		public string[] characterUuidList;
	}
}
