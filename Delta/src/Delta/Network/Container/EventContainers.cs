/*
 * Request forms and parsers for the event endpoints. They cover the publish end date of an event
 * and the URL filter lists for an event's web pages in a room. They also cover a direct link,
 * checked with an event code and a token, that gives the event, the first room, the avatar and the
 * entry options. The filter parser returns the payload itself, while the other two return the
 * whole response with __bas and __err.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// イベントの公開終了日時(event/publish_date)
	/// </summary>
	public class EventPublishDateContainer
	{
		public static EventPublishDateResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<EventPublishDateResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			return data;
		}
	}

	[Serializable]
	public class EventPublishDateResponse : BaseResponse
	{
		public EventPublishDateData __dat;
	}

	[Serializable]
	public class EventPublishDateData
	{
		public string endDate;		//!< イベント終了日時
	}

	/// <summary>
	/// イベントのWebページの制限(/event/gimmick_detail)
	/// </summary>
	public class EventWebFilteringContainer
	{
		/// <summary>
		/// レスポンスの __dat を返す(失敗時は null)
		/// </summary>
		public static EventWebFilteringInfo GetResponse(string json)
		{
			// Unwraps __dat here; with ?. a null parse result gives null instead of throwing, and
			// __bas and __err are not returned.
			return JsonUtility.FromJson<EventWebFilteringResponse>(json)?.__dat;
		}

		public static BaseRequestData GetRequestData(string room_uuid, int event_id)
		{
			var data = new BaseRequestData();
			// Both room_uuid and event_id are sent, room_uuid as text and event_id through the int
			// overload.
			data.AddField("room_uuid", room_uuid);
			data.AddField("event_id", event_id);
			return data;
		}
	}

	[Serializable]
	public class EventWebFilteringResponse : BaseResponse
	{
		public EventWebFilteringInfo __dat;
	}

	/// <summary>
	/// 開けないURL(blackList)と開けるURL(whiteList、空なら全て)。URLの一部で照合する
	/// </summary>
	[Serializable]
	public class EventWebFilteringInfo
	{
		public string[] blackList;
		public string[] whiteList;
	}

	/// <summary>
	/// ダイレクトリンクの許可(/direct_link/allow)
	/// </summary>
	public class DirectLinkAllowContainer
	{
		public static DirectLinkAllowResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<DirectLinkAllowResponse>(json);
		}

		public static BaseRequestData GetRequestData(string event_code, string token)
		{
			var data = new BaseRequestData();
			data.AddField("event_code", event_code);
			// The code and the token are sent as given; the answer's __dat tells where and how the
			// link lets the user in.
			data.AddField("token", token);
			return data;
		}
	}

	[Serializable]
	public class DirectLinkAllowResponse : BaseResponse
	{
		public DirectLinkAllowResourceData __dat;
	}

	/// <summary>
	/// リンク先のイベントと入室の設定
	/// </summary>
	[Serializable]
	public class DirectLinkAllowResourceData
	{
		public int eventId;					//!< イベントID
		public string roomUuid;				//!< 最初に入るルーム
		public string avatarBinaryCode;		//!< 使うアバター
		public string ticketURL;			//!< チケット購入ページ
		public bool isJoinGuest;			//!< ゲストで入る
		public bool isProfileExchange;		//!< プロフィール交換を使う
		public bool isUseAllAbility;		//!< 全ての機能を使う
	}
}
