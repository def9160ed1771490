/*
 * Parses replies for the room's video monitors: the monitor list, one monitor's playback status,
 * and play, pause and stop. Each container here has only GetResponse, which runs JsonUtility on
 * the reply text. Play, pause and stop read plain BaseResponse. The status reply carries the
 * server's current time next to the start and sync times.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ルームの動画モニターの一覧(/monitor/list)
	/// </summary>
	public class MvMonitorListContainer
	{
		public static GetMvMonitorListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GetMvMonitorListResponse>(json);
		}
	}

	[Serializable]
	public class GetMvMonitorListResponse : BaseResponse
	{
		public GetMvMonitorListData __dat;
	}

	[Serializable]
	public class GetMvMonitorListData
	{
		/// <summary>
		/// One RoomMvMonitorResource per monitor in the room.
		/// </summary>
		public RoomMvMonitorResource[] list;
	}

	/// <summary>
	/// 動画モニター1つ
	/// </summary>
	[Serializable]
	public class RoomMvMonitorResource
	{
		public string monitorId;	//!< モニター名(ワールドのオブジェクト名)
		public int status;			//!< 1 で再生中
		public int streamType;		//!< 0 以外でオンデマンド
		public string windowsUrl;	//!< 再生するURL
	}

	/// <summary>
	/// 動画モニターの再生状態(/monitor/status)
	/// </summary>
	public class MvMonitorStatusContainer
	{
		public static GetMvMonitorStatusResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<GetMvMonitorStatusResponse>(json);
		}
	}

	[Serializable]
	public class GetMvMonitorStatusResponse : BaseResponse
	{
		public GetMvMonitorStatusData __dat;
	}

	/// <summary>
	/// 再生状態(時刻はサーバーのUNIX秒)
	/// </summary>
	[Serializable]
	public class GetMvMonitorStatusData
	{
		public int status;		//!< 1 で再生中
		/// <summary>
		/// The three times are long rather than int, so values beyond the int range still fit.
		/// </summary>
		public long nowTime;	//!< サーバーの現在時刻
		public long startTime;	//!< 再生開始時刻
		public long syncTime;	//!< 同期再生の時刻
	}

	/// <summary>
	/// 動画モニターの再生(/monitor/play)
	/// </summary>
	public class MvMonitorPlayContainer
	{
		/// <summary>
		/// Play, pause and stop share this body: the reply is only checked through the BaseResponse
		/// fields.
		/// </summary>
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}
	}

	/// <summary>
	/// 動画モニターの一時停止(/monitor/pause)
	/// </summary>
	public class MvMonitorPauseContainer
	{
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}
	}

	/// <summary>
	/// 動画モニターの停止(/monitor/stop)
	/// </summary>
	public class MvMonitorStopContainer
	{
		public static BaseResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BaseResponse>(json);
		}
	}
}
