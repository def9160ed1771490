/*
 * Data types and request builders for the event ticket calls. Each container pairs a
 * GetRequestData form builder with a GetResponse that parses the reply through JsonUtility into a
 * response whose __dat field carries the payload. bought_list sends the character, device platform
 * and product name and gets back EventTicketInfoData, which holds the sections as separate arrays.
 * event_info and check each send only an event id, and check answers with a single haveTicket
 * flag.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
	/// <summary>
	/// チケットの種類(チケット一覧の区分)
	/// </summary>
	public enum EventTicketType
	{
		Official,
		Organization,
		Exam,
		Bought,
	}

	/// <summary>
	/// イベントの可動状態(EventTicketInfo.eventStatus)
	/// </summary>
	public enum EventTicketStatus
	{
		/// <summary>
		/// The values are explicit so they match the numbers the server puts in eventStatus, and
		/// reordering the members does not change them.
		/// </summary>
		Published = 0,	//!< 動作中
		Locked = 1,		//!< ロック中(操作は可能)
		Frozen = 2,		//!< 凍結中(操作はできない)
	}

	/// <summary>
	/// 区分ごとのチケット一覧(ticket/bought_list、ticket/organization_list)
	/// </summary>
	[Serializable]
	public class EventTicketInfoData
	{
		public EventTicketInfo[] eventTicketOfficialInfos;		//!< 公式
		public EventTicketInfo[] eventTicketOrganizationInfos;	//!< 組織
		public EventTicketInfo[] eventTicketExamInfos;			//!< 審査中
		public EventTicketInfo[] eventTicketBoughtInfos;		//!< 購入済み
	}

	/// <summary>
	/// 購入済みチケットの一覧(ticket/bought_list)
	/// </summary>
	public class TicketBoughtListContainer
	{
		public static TicketBoughtListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<TicketBoughtListResponse>(json);
		}

		/// <summary>
		/// device_platform is sent as an integer, and this code does not decide which platform each
		/// number means.
		/// </summary>
		public static BaseRequestData GetRequestData(string character_uuid, int device_platform, string product_name)
		{
			var data = new BaseRequestData();
			data.AddField("character_uuid", character_uuid);
			data.AddField("device_platform", device_platform);
			data.AddField("product_name", product_name);
			return data;
		}
	}

	[Serializable]
	public class TicketBoughtListResponse : BaseResponse
	{
		public EventTicketInfoData __dat;
	}

	/// <summary>
	/// イベントの情報とチケットの有無(ticket/event_info)
	/// </summary>
	public class TicketEventInfoContainer
	{
		public static TicketEventInfoResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<TicketEventInfoResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			return data;
		}
	}

	[Serializable]
	public class TicketEventInfoResponse : BaseResponse
	{
		public TicketEventInfoData __dat;
	}

	/// <summary>
	/// チケットを持っているかの確認(ticket/check)
	/// </summary>
	public class TicketCheckContainer
	{
		public static TicketCheckResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<TicketCheckResponse>(json);
		}

		public static BaseRequestData GetRequestData(int event_id)
		{
			var data = new BaseRequestData();
			data.AddField("event_id", event_id);
			return data;
		}
	}

	[Serializable]
	public class TicketCheckResponse : BaseResponse
	{
		public TicketCheckData __dat;
	}

	[Serializable]
	public class TicketCheckData
	{
		/// <summary>
		/// This is false both when the character has no ticket and when the key is missing from the
		/// reply, because a bool field defaults to false.
		/// </summary>
		public bool haveTicket;		//!< チケットを持っているか
	}
}
