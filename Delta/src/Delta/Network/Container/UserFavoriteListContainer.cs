/*
 * Builds the favorites list request and parses the reply into an array of CharacterData. The
 * response types are nested in this class.
 */
using UnityEngine;

using Delta.Core.Utility;
using Delta.Network.WebRequest;

namespace Delta.Network.Container
{
    public class UserFavoriteListContainer : MonoBehaviour
    {
        public const string URL = "user_favorite/list";


        public static UserFavoriteListContainer.FavoriteListResponse GetResponse(string json)
        {
            UserFavoriteListContainer.FavoriteListResponse master = UnityEngine.JsonUtility.FromJson<UserFavoriteListContainer.FavoriteListResponse>(json);
            return master;
        }

        /// <summary>
        /// With no argument the request carries no fields. Only null is checked, so an empty string
        /// is still sent as target_character_uuid.
        /// </summary>
        public static BaseRequestData GetRequestData(string targetCharacterUuid = null)
        {
            BaseRequestData requestData = new BaseRequestData();
            if (targetCharacterUuid != null)
            {
                requestData.AddField("target_character_uuid", targetCharacterUuid);
            }

            return requestData;
        }

        [System.Serializable]
        public class FavoriteListResponse : BaseResponse
        {
            public UserFavoriteListContainer.FavoriteListData __dat;
        }

        /// <summary>
        /// Holds the favorite characters from the reply's __dat, one CharacterData entry per
        /// character.
        /// </summary>
        [System.Serializable]
        public class FavoriteListData
        {
            public CharacterData[] favoriteCharacterList;
        }
    }
}
