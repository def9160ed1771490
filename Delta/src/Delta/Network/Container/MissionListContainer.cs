/*
 * Builds the mission list request for an event and a room. It parses the reply into an array of
 * entries, each with a key, a sub key, a point value and a count.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;

namespace Delta.Network.Container
{
	public class MissionListContainer : 
	MonoBehaviour {

		public const string URL = "mission/list";

		public static MissionListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MissionListResponse>(json);
		}

		/// <summary>
		/// Both ids are sent as integer fields, and there are no other filters.
		/// </summary>
		public static BaseRequestData GetRequestData(int event_id,int room_id)
		{
			var data = new BaseRequestData();
			
			data.AddField("event_id", event_id);
			data.AddField("room_id", room_id);
			
			return data;
		}
	}

	[Serializable]
	public class MissionListResponse : BaseResponse 
	{
		public MissionList __dat;
	}
	[Serializable]
	public class MissionList
	{
		public MissionListData[] missionList;
	}
	[Serializable]
	public class MissionListData{
		public string key;
		public string subKey;
		public int point;
		public int count;
	}
}
