/*
 * Builds the request for the ticket guest endpoint and parses its JSON reply into a response whose
 * __dat carries one EventTicketInfo.
 */
namespace Delta.Network.Container
{
	public class TicketGuestContainer
	{
		public const string URL = "/ticket/guest";
		
		public static TicketGuestResponse GetResponse(string json)
		{
			TicketGuestResponse master = UnityEngine.JsonUtility.FromJson<TicketGuestResponse>(json);
			return master;
		}
		
		/// <summary>
		/// No fields are added, so the request carries no parameters of its own.
		/// </summary>
		public static BaseRequestData GetRequestData()
		{
			BaseRequestData requestData = new BaseRequestData();

			return requestData;
		}
	}

	[System.Serializable]
	public class TicketGuestResponse : BaseResponse
	{
		public TicketGuestResourceData __dat;
	}

	[System.Serializable]
	public class TicketGuestResourceData
	{
		public EventTicketInfo eventTicketInfo;
	}
}
