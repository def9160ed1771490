/*
 * Builds a request that adds a character to the user's favorites, and parses the reply as a plain
 * BaseResponse with no payload.
 */
using UnityEngine;

using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class UserFavoriteAddContainer : MonoBehaviour
    {
        public const string URL = "user_favorite/add";

        public static BaseResponse GetResponse(string json)
        {
            BaseResponse master = UnityEngine.JsonUtility.FromJson<BaseResponse>(json);
            return master;
        }

        public static BaseRequestData GetRequestData(string friend_character_uuid)
        {
            BaseRequestData requestData = new BaseRequestData();
            // The parameter name differs from the wire key: the UUID is sent as
            // target_character_uuid, the same key the delete request uses.
            requestData.AddField("target_character_uuid", friend_character_uuid);

            return requestData;
        }
    }

}
