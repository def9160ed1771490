/*
 * Joins a voice channel identified by type, room and channel ID, sending a join mode and a maximum
 * member count. The reply returns a status, the current join count and the cap. Request builds the
 * form, starts the call on the shared WebRequestManager, and parses that manager's JsonText when
 * it succeeds.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class VoiceChannelJoinContainer
    {
        public const string URL = "voice/channel/join";

        public static VoiceChannelJoinResponse GetResponse(string json)
        {
            VoiceChannelJoinResponse master = UnityEngine.JsonUtility.FromJson<VoiceChannelJoinResponse>(json);
            return master;
        }
        
        /// <summary>
        /// Both enums are cast to int before they are added, so the server receives their numeric
        /// values. All five fields are always sent, even when channel_id is null or empty.
        /// </summary>
        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id, string channel_id, JoinVoiceChannelMode join_mode, int join_max)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("channel_type", (int)channel_type);
            requestData.AddField("room_id", room_id);
            requestData.AddField("channel_id", channel_id);
            requestData.AddField("join_mode", (int)join_mode);
            requestData.AddField("join_max", join_max);

            return requestData;
        }

        /// <summary>
        /// success may be null, in which case the parsed reply is dropped. failure is passed
        /// straight to StartRequest.
        /// </summary>
        public static void Request(VoiceChannelType channel_type, int room_id, string channel_id, JoinVoiceChannelMode join_mode, int join_max, System.Action<VoiceChannelJoinResponse> success, System.Action<int, ErrorContainer> failure)
        {
            WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(channel_type, room_id, channel_id, join_mode, join_max), () =>
            {
                VoiceChannelJoinResponse res = GetResponse(WebRequestManager.Instance.JsonText);
                if(success != null)success(res);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelJoinResponse : BaseResponse
    {
        public VoiceChannelJoinData __dat;
    }

    [System.Serializable]
    public class VoiceChannelJoinData
    {
        public int status;
        public int joinCount;
        public int joinMax;
    }
}
