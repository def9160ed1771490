/*
 * Asks the ticket organization list endpoint for tickets, sending a character UUID and a device
 * platform code. Request builds the form with GetRequestData and starts the call on the shared
 * WebRequestManager. On success it parses that manager's JsonText with GetResponse and passes the
 * result to the caller.
 */
using Delta.Core.Utility;
using UnityEngine;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class TicketOrganizationListContainer
    {
        public const string URL = "ticket/organization_list";
        
        public static TicketOrganizationListResponse GetResponse(string json)
        {
            TicketOrganizationListResponse master = UnityEngine.JsonUtility.FromJson<TicketOrganizationListResponse>(json);
            return master;
        }
        
        public static BaseRequestData GetRequestData(string character_uuid, int device_platform)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("character_uuid", character_uuid);
	        requestData.AddField("device_platform", device_platform);

            return requestData;
        }

        /// <summary>
        /// success may be null, in which case the reply is still parsed but then dropped. failure
        /// is handed to StartRequest unchanged.
        /// </summary>
        public static void Request(string character_uuid, int device_platform, System.Action<TicketOrganizationListResponse> success, System.Action<int, ErrorContainer> failure)
        {
			WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(character_uuid, device_platform), () =>
            {
                // Reads the singleton's JsonText when the callback runs, so the text must still
                // hold this request's reply at that point.
                TicketOrganizationListResponse res = GetResponse(WebRequestManager.Instance.JsonText);
                if (success != null) success(res);
            }, failure);
        }
    }

    [System.Serializable]
    public class TicketOrganizationListResponse : BaseResponse
    {
        public EventTicketInfoData __dat;
    }
}
