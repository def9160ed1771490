/*
 * Builds the room-scoped request for the caller's own intercom and parses a reply whose __dat
 * carries a single intercom name. It mirrors IntercomInfoContainer but returns one name instead of
 * a list.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
namespace Delta.Network.Container
{
	public class IntercomMyInfoContainer : 
	MonoBehaviour {

		public const string URL = "intercom/my_info";

		public static IntercomMyResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<IntercomMyResponse>(json);
		}

		public static BaseRequestData GetRequestData(int room_id)
		{
			var data = new BaseRequestData();
			
			data.AddField("room_id", room_id);
			return data;
		}
	}
	[Serializable]
	public class IntercomMyResponse : BaseResponse 
	{
		public IntercomMyInfo __dat;
	}

	[Serializable]
	public class IntercomMyInfo 
	{
	public string intercomName;
	}
	
}
