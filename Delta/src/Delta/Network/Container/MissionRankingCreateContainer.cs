/*
 * Requests creation of a mission ranking for an event and a room over a chosen set of keys, and
 * parses the resulting ranking. GetRequestData joins the key list into one comma-terminated
 * string. The reply's __dat.ranking gives the ranking key and a list of name, point and rank
 * entries.
 */
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using System;
using System.Collections.Generic;
namespace Delta.Network.Container
{
	public class MissionRankingCreateContainer : 
	MonoBehaviour {

		public const string URL = "mission/ranking/create";

		public static MissionRankingCreateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MissionRankingCreateResponse>(json);
		}
		
		public static BaseRequestData GetRequestData(int event_id,int room_id, List<string> keyList, string ranking_key)
		{
			var data = new BaseRequestData();
			
			data.AddField("event_id", event_id);
			data.AddField("room_id", room_id);
			
			// Every key gets a trailing comma, so ["a","b"] sends "a,b," and an empty list sends
			// an empty string; a null list throws in the foreach.
			string keyParam = "";
			foreach(var key in keyList)
			{
				keyParam += key + ",";
			}
			data.AddField("keys", keyParam);
			data.AddField("ranking_key", ranking_key);
			
			return data;
		}
		
	}

	[Serializable]
	public class MissionRankingCreateResponse : BaseResponse 
	{
		public MissionRankingCreateData __dat;
	}


	[Serializable]
	public class MissionRankingCreateData{

		public MissionRankingCreate ranking;
	}
	
	[Serializable]
	public class MissionRankingCreate{

		public string key;//下記でフィルタしたランキングキー（キーに含まれる） instanceなら装飾品のid keyならitemのkey
		public MissionRankingCreateElement[] list;
	}

	[Serializable]
	public class MissionRankingCreateElement{
		public string name;//ユーザ名
		public int point;//得点
		public int rank;//ランク
	}
}
