/*
 * Builds a request that removes a character from the user's favorites, and parses the reply as a
 * plain BaseResponse with no payload.
 */
using UnityEngine;

using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class UserFavoriteDeleteContainer : MonoBehaviour
    {
        public const string URL = "user_favorite/delete";

        public static BaseResponse GetResponse(string json)
        {
            BaseResponse master = UnityEngine.JsonUtility.FromJson<BaseResponse>(json);
            return master;
        }

        public static BaseRequestData GetRequestData(string friend_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            // The UUID is sent as target_character_uuid, the same key the add request uses, so
            // both requests name the same character.
            requestData.AddField("target_character_uuid", friend_character_uuid);

            return requestData;
        }
    }
}
