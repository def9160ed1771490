/*
 * Fetches the head counts of every area of an event. The request sends event_id as a string, and
 * the reply holds one RoomJoinInfo per room with its join counts, its cap and the counts per
 * parallel room. ParallelInfo marks its GameObject field NonSerialized, so JsonUtility skips that
 * field.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// イベントの各エリアの入室人数(room/join_info_list)
	/// </summary>
	public class RoomJoinInfoListContainer
	{
		public static RoomJoinInfoListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<RoomJoinInfoListResponse>(json);
		}

		public static BaseRequestData GetRequestData(string event_id)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			return data;
		}
	}

	[Serializable]
	public class RoomJoinInfoListResponse : BaseResponse
	{
		public RoomJoinInfoListData __dat;
	}

	[Serializable]
	public class RoomJoinInfoListData
	{
		public RoomJoinInfo[] roomJoinInfos;
	}

	/// <summary>
	/// エリア(ルーム)1つの入室人数
	/// </summary>
	[Serializable]
	public class RoomJoinInfo
	{
		/// <summary>
		/// ulong, the same type as RoomInfo.roomId.
		/// </summary>
		public ulong roomId;				//!< ルームID(EventAreaInfo.id)
		public int roomJoinNum;				//!< 入室人数
		public int roomJoinRealNum;			//!< 実際の入室人数
		public int roomJoinMaxNum;			//!< 入室制限数
		/// <summary>
		/// Each ParallelInfo has the same two counts as the room itself, split out by parallelNum.
		/// </summary>
		public ParallelInfo[] parallelInfos;	//!< 並列ルームごとの人数
	}
}
