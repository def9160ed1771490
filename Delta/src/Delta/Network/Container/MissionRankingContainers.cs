/*
 * Covers three mission calls: fetching one ranking by key, fetching every ranking of a room, and
 * updating a saved mission score. The two ranking replies share MissionRankingGet. A single
 * ranking and each element of the list array therefore have the same shape: the top entries plus
 * the caller's own entry. The request builders add event_id and room_id first, then the keys
 * specific to the call. Replies are parsed with JsonUtility into the matching response types.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ランキング1つの取得(mission/ranking/get)
	/// </summary>
	public class MissionRankingGetContainer
	{
		public static MissionRankingGetResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MissionRankingGetResponse>(json);
		}

		/// <summary>
		/// Parameter names mirror the keys that are sent; ranking_key is passed as a string with no
		/// checks here.
		/// </summary>
		public static BaseRequestData GetRequestData(int event_id, int room_id, string ranking_key)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			data.AddField("room_id", room_id);
			data.AddField("ranking_key", ranking_key);
			return data;
		}
	}

	[Serializable]
	public class MissionRankingGetResponse : BaseResponse
	{
		public MissionRankingGetData __dat;
	}

	[Serializable]
	public class MissionRankingGetData
	{
		/// <summary>
		/// A single MissionRankingGet here, while the list call returns an array of the same type
		/// under rankings.
		/// </summary>
		public MissionRankingGet ranking;
	}

	/// <summary>
	/// ルームのランキング全ての取得(mission/ranking/list)
	/// </summary>
	public class MissionRankingListContainer
	{
		public static MissionRankingListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MissionRankingListResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id, int room_id)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			data.AddField("room_id", room_id);
			return data;
		}
	}

	[Serializable]
	public class MissionRankingListResponse : BaseResponse
	{
		public MissionRankingListData __dat;
	}

	[Serializable]
	public class MissionRankingListData
	{
		/// <summary>
		/// Each element has the same key, top list and self entry as the single-ranking reply.
		/// </summary>
		public MissionRankingGet[] rankings;
	}

	/// <summary>
	/// ランキング1つ(上位と自分の順位)
	/// </summary>
	[Serializable]
	public class MissionRankingGet
	{
		public string key;							//!< ランキングキー
		public MissionRankingGetElement[] list;		//!< 上位
		public MissionRankingGetElement self;		//!< 自分(ランク外なら空)
	}

	[Serializable]
	public class MissionRankingGetElement
	{
		public string characterUuid;	//!< キャラクターUUID
		public string name;				//!< ユーザ名
		public int point;				//!< 得点
		public int rank;				//!< ランク
	}

	/// <summary>
	/// セーブデータ(ミッション)の得点更新(mission/update)
	/// </summary>
	public class MissionUpdateContainer
	{
		public static MissionUpdateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<MissionUpdateResponse>(json);
		}

		/// <summary>
		/// Every argument is sent as given. The limits go out as plain numbers, so any clamping of
		/// point or update counts is not done in this method.
		/// </summary>
		public static BaseRequestData GetRequestData(int event_id, int room_id, string key, string sub_key, int point_type, int point, int point_limit, int point_min_limit, int update_limit)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			data.AddField("room_id", room_id);
			data.AddField("key", key);
			data.AddField("sub_key", sub_key);
			data.AddField("point_type", point_type);
			data.AddField("point", point);
			data.AddField("point_limit", point_limit);
			data.AddField("point_min_limit", point_min_limit);
			data.AddField("update_limit", update_limit);
			return data;
		}
	}

	[Serializable]
	public class MissionUpdateResponse : BaseResponse
	{
		/// <summary>
		/// The update reply nests twice: __dat holds info, which holds the updated subKey, point
		/// and count.
		/// </summary>
		public MissionUpdateData __dat;
	}

	[Serializable]
	public class MissionUpdateData
	{
		public MissionUpdateInfo info;
	}

	/// <summary>
	/// 更新後のサブキーの値
	/// </summary>
	[Serializable]
	public class MissionUpdateInfo
	{
		public string subKey;
		public int point;
		public int count;
	}
}
