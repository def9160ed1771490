using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
using Delta.Core.Utility;

namespace Delta.Network.Container
{
	public class KickReportExecContainer : 
	MonoBehaviour {

		public const string URL = "/kick_report/exec";

		public static KickReportExecResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<KickReportExecResponse>(json);
		}

		/// <summary>
		/// Sends a report against the suspect character from the reporting character in the given
		/// event room.
		/// </summary>
		public static BaseRequestData GetRequestData(string character_uuid,int device_platform,int event_id,string room_uuid,string suspect_character_uuid)
		{
			var data = new BaseRequestData();
			
			data.AddField("character_uuid", character_uuid);
			data.AddField("device_platform", device_platform);
			data.AddField("event_id", event_id);
			data.AddField("room_uuid", room_uuid);
			data.AddField("suspect_character_uuid", suspect_character_uuid);

			return data;
		}
	}

	/// <summary>
	/// No payload fields; only the base response data is used.
	/// </summary>
	[Serializable]
	public class KickReportExecResponse : BaseResponse 
	{

	}
}
