using Delta.Network.WebRequest;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Network.Container
{
	public class KickReportSendContainer : 
	MonoBehaviour {

		public const string URL = "/kick_report/send";

		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}

		/// <summary>
		/// Like the exec report, but it also names the text chat by tchat_uuid and carries the
		/// free-text report.
		/// </summary>
		public static BaseRequestData GetRequestData(string character_uuid,int device_platform,int event_id,string tchat_uuid, string room_uuid,string suspect_character_uuid,string report_text)
		{
			var data = new BaseRequestData();
			
			data.AddField("character_uuid", character_uuid);
			data.AddField("device_platform", device_platform);
			data.AddField("event_id", event_id);
			data.AddField("tchat_uuid",tchat_uuid);
			data.AddField("room_uuid", room_uuid);
			data.AddField("suspect_character_uuid", suspect_character_uuid);
			data.AddField("report_text", report_text);
			return data;
		}
	}
}
