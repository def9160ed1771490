/*
 * Asks for the voice channels that a target character is in, and returns them as pairs of channel
 * type and ID. Request chains GetRequestData, the shared WebRequestManager and GetResponse, and
 * passes the parsed reply to success.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class VoiceChannelGetContainer
    {
        public const string URL = "voice/channel/get";
        
        public static VoiceChannelGetResponse GetResponse(string json)
        {
            VoiceChannelGetResponse master = UnityEngine.JsonUtility.FromJson<VoiceChannelGetResponse>(json);
            return master;
        }
        
        public static BaseRequestData GetRequestData(string target_character_uuid)
        {
            var requestData = new BaseRequestData();
			requestData.AddField("target_character_uuid", target_character_uuid);

            return requestData;
        }

        /// <summary>
        /// success may be null, and the parsed reply is then dropped. failure goes to StartRequest
        /// unchanged, so error handling is left to the caller.
        /// </summary>
        public static void Request(string target_character_uuid, System.Action<VoiceChannelGetResponse> success, System.Action<int, ErrorContainer> failure)
        {
	        WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(target_character_uuid), () =>
            {
                VoiceChannelGetResponse res = GetResponse(WebRequestManager.Instance.JsonText);
                if(success != null)success(res);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelGetResponse : BaseResponse
    {
        public VoiceChannelGetData __dat;
    }

    [System.Serializable]
    public class VoiceChannelGetData
    {
        public JoinVoiceChannelInfo[] list;
    }

    /// <summary>
    /// channelType is a plain int here, matching the integer form in which the join, leave and list
    /// requests send VoiceChannelType.
    /// </summary>
    [System.Serializable]
    public class JoinVoiceChannelInfo
    {
        public int channelType;
        public string channelId;
    }
}
