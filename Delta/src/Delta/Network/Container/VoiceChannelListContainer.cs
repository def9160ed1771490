/*
 * Lists the voice channels of one type in a room, optionally narrowed to a single channel ID. Each
 * entry gives type, ID, current join count and cap. Request builds the form, starts the call on
 * the shared WebRequestManager, and parses its JsonText when it succeeds.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class VoiceChannelListContainer
    {
        public const string URL = "voice/channel/list";
        
        public static VoiceChannelListResponse GetResponse(string json)
        {
            VoiceChannelListResponse master = UnityEngine.JsonUtility.FromJson<VoiceChannelListResponse>(json);
            return master;
        }
        
        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id, string channel_id)
        {
            BaseRequestData requestData = new BaseRequestData();
			requestData.AddField("channel_type", (int)channel_type);
			requestData.AddField("room_id", room_id);
			// A null or empty channel ID leaves the field out, so the request carries only type
			// and room. The join and leave requests, by contrast, always send channel_id.
			if (!string.IsNullOrEmpty(channel_id))
			{
				requestData.AddField("channel_id", channel_id);
			}

            return requestData;
        }
        
        /// <summary>
        /// success may be null, in which case the parsed list is dropped. failure is passed to
        /// StartRequest unchanged.
        /// </summary>
        public static void Request(VoiceChannelType channel_type, int room_id, string channel_id, System.Action<VoiceChannelListResponse> success, System.Action<int, ErrorContainer> failure)
        {
            WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(channel_type, room_id, channel_id), () =>
            {
                VoiceChannelListResponse res = GetResponse(WebRequestManager.Instance.JsonText);
                if(success != null)success(res);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelListResponse : BaseResponse
    {
        public VoiceChannelListData __dat;
    }

    [System.Serializable]
    public class VoiceChannelListData
    {
        public VoiceChannelInfo[] list;
    }

    [System.Serializable]
    public class VoiceChannelInfo
    {
        public int channelType;
        public string channelId;
        public int joinCount;
        public int joinMax;
    }
}
