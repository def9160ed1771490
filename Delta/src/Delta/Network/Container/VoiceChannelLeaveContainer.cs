/*
 * Leaves a voice channel identified by type, room and channel ID, and parses the reply, which
 * carries only a status code. Request builds the form, starts the call on the shared
 * WebRequestManager, and parses its JsonText when it succeeds.
 */
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class VoiceChannelLeaveContainer
    {
        public const string URL = "voice/channel/leave";

        public static VoiceChannelLeaveResponse GetResponse(string json)
        {
            VoiceChannelLeaveResponse master = UnityEngine.JsonUtility.FromJson<VoiceChannelLeaveResponse>(json);
            return master;
        }
        
        /// <summary>
        /// Uses the same three identifying fields and int-cast channel type as the join request,
        /// but has no mode or cap. channel_id is always sent, even when it is empty.
        /// </summary>
        public static BaseRequestData GetRequestData(VoiceChannelType channel_type, int room_id, string channel_id)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("channel_type", (int)channel_type);
            requestData.AddField("room_id", room_id);
            requestData.AddField("channel_id", channel_id);

            return requestData;
        }

        /// <summary>
        /// success may be null, in which case the reply is parsed and then dropped. failure goes to
        /// StartRequest unchanged.
        /// </summary>
        public static void Request(VoiceChannelType channel_type, int room_id, string channel_id, System.Action<VoiceChannelLeaveResponse> success, System.Action<int, ErrorContainer> failure)
        {
            WebRequestManager.Instance.StartRequest(URL, WebRequestManager.ReceiveType.Json, GetRequestData(channel_type, room_id, channel_id), () =>
            {
                VoiceChannelLeaveResponse res = GetResponse(WebRequestManager.Instance.JsonText);
                if(success != null)success(res);
            }, failure);
        }
    }

    [System.Serializable]
    public class VoiceChannelLeaveResponse : BaseResponse
    {
        public VoiceChannelLeaveData __dat;
    }

    [System.Serializable]
    public class VoiceChannelLeaveData
    {
        public int status;
    }
}
