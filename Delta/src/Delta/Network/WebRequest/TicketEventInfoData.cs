/*
 * Marked Serializable so the ticket/event_info reply can be deserialized into its three public
 * fields.
 */
using System;

namespace Delta.Network.WebRequest
{
	/// <summary>
	/// イベントの情報とチケットの有無(ticket/event_info)
	/// </summary>
	[Serializable]
	public class TicketEventInfoData
	{
		public bool haveTicket;					//!< チケットを持っているか
		public string ticketURL;				//!< チケット購入ページ
		public Delta.Network.Container.EventTicketInfo eventTicketInfo;	//!< イベント
	}
}
