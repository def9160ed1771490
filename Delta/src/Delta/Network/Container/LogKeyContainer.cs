/*
 * Builds the action_log/send request that records one action for an event and room, with the
 * action name and its date as strings. The reply is parsed as a plain BaseResponse.
 */
using Delta.Network.WebRequest;
using UnityEngine;

namespace Delta.Network.Container
{
	public class LogKeyContainer : 
	MonoBehaviour {

		public const string URL = "action_log/send";

		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id, string room_uuid, string action, string action_date)
		{
			var data = new BaseRequestData();
			
			data.AddField("event_id", event_id);
			data.AddField("room_uuid", room_uuid);
			data.AddField("action", action);
			data.AddField("action_date", action_date);
			return data;
		}
	}
}
