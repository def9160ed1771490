/*
 * Builds a tip-use request naming a target character, a room and an item, and parses the reply,
 * whose payload is a single tip value.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class UseTipContainer
    {
        public const string URL  = "tip/use";

        /// <summary>
        /// Takes no argument and parses whatever JsonText the shared WebRequestManager currently
        /// holds, so call it only after the tip/use reply has arrived.
        /// </summary>
        public static UseTipResponse GetResponse()
        {
            var response = JsonUtility.FromJson<UseTipResponse>(WebRequestManager.Instance.JsonText);
            return response;
        }
        public static BaseRequestData GetRequestData(string targetId, string roomUuid, int itemId)
        {
            var requestData = new BaseRequestData();

            requestData.AddField("target_character_uuid", targetId);
            requestData.AddField("room_uuid", roomUuid);
            requestData.AddField("item_id", itemId);

            return requestData;
        }
    }

    #region UseTipResponse
    [System.Serializable]
    public class UseTipResponse : BaseResponse
    {
        public UseTipResult __dat;
    }

    [System.Serializable]
    public class UseTipResult
    {
        public int tipValue;
    }
    #endregion
}
