/*
 * Sends the menus' social requests (friend, block, cast, room authority, favorite) to the web
 * server and reports the outcome through callbacks. Most actions go through Request, which wraps
 * the target character uuid as target_character_uuid, and then through Send. Send starts a JSON
 * request and either runs success or routes the error to the caller's failure or to the default
 * handling. FriendRemove first shows an OK/Cancel popup and sends only when OK is pressed.
 * RequestList fetches a character list: favorites use their own container, and the other kinds
 * share one endpoint shape read through SocialListResponse.
 */
using System;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// フレンド・お気に入り・ブロック・キャスト・ルームの権限のリクエスト。
    /// 成功したら success、失敗したら failure(null なら通信の標準のエラー処理)を呼ぶ
    /// </summary>
    public static class SocialManager
    {
        /// <summary>
        /// These endpoint paths are handed to WebRequestManager.StartRequest. Favorites use the URL
        /// constants of their own containers instead.
        /// </summary>
        private const string URL_FRIEND_REQUEST = "user_friend/request";
        private const string URL_FRIEND_ACCEPT = "user_friend/accept";
        private const string URL_FRIEND_DELETE = "user_friend/delete";
        private const string URL_FRIEND_REJECT = "user_friend/reject";
        private const string URL_BLOCK_ADD = "user_block/add";
        private const string URL_BLOCK_DELETE = "user_block/delete";
        private const string URL_CAST_APPOINTMENT = "room_cast/appointment";
        private const string URL_CAST_DISMISSAL = "room_cast/dismissal";
        private const string URL_AUTHORITY_ADD = "room_authority/add";
        private const string URL_AUTHORITY_DELETE = "room_authority/delete";
        private const string URL_FRIEND_LIST = "user_friend/list";
        private const string URL_FRIEND_REQUESTED_LIST = "user_friend/requested_list";
        private const string URL_BLOCK_LIST = "user_block/list";

        /// <summary>
        /// Serializable so that JsonUtility fills this nested type. JsonUtility matches fields to
        /// JSON keys by name, so __dat is read from a key of exactly that spelling.
        /// </summary>
        [Serializable]
        private class SocialListResponse : BaseResponse
        {
            public SocialListData __dat;
        }

        [Serializable]
        private class SocialListData
        {
            public CharacterData[] characterList;
        }

        /// <summary>フレンド申請</summary>
        public static void FriendRequest(string characterUuid, Action success, Action failure)
        {
            Request(URL_FRIEND_REQUEST, characterUuid, success, failure);
        }

        /// <summary>フレンド申請を受ける</summary>
        public static void FriendAccept(CharacterData characterInfo, Action success, Action failure)
        {
            Request(URL_FRIEND_ACCEPT, characterInfo.characterUuid, success, failure);
        }

        /// <summary>
        /// フレンドの解除(Cancel)か申請の却下(Reject)。確認してから送る
        /// </summary>
        /// <param name="title">確認の見出し</param>
        /// <param name="action">確認の本文の「名前」の後ろに付ける言葉</param>
        public static void FriendRemove(CharacterData characterInfo, string title, string action, ProfilePopup.ProfileButtonType type, Action success)
        {
            // Only Reject uses the reject endpoint. Every other button type, such as Cancel,
            // deletes the friend.
            string url = type == ProfilePopup.ProfileButtonType.Reject ? URL_FRIEND_REJECT : URL_FRIEND_DELETE;
            // The body is the name followed directly by action, with no separator. failure is
            // null, so a failed request gets the default error handling. success runs only after
            // OK is pressed and the reply succeeds.
            Confirm(title, characterInfo.name + action, () => Request(url, characterInfo.characterUuid, success, null));
        }

        /// <summary>お気に入りに登録</summary>
        public static void FavoriteRegistration(CharacterData characterInfo, Action success, Action failure)
        {
            // Favorites build their request data through their own container instead of Request,
            // but they share Send's callback handling.
            Send(UserFavoriteAddContainer.URL, UserFavoriteAddContainer.GetRequestData(characterInfo.characterUuid), success, failure);
        }

        /// <summary>お気に入りを解除</summary>
        public static void FavoriteCancel(CharacterData characterInfo, Action success, Action failure)
        {
            Send(UserFavoriteDeleteContainer.URL, UserFavoriteDeleteContainer.GetRequestData(characterInfo.characterUuid), success, failure);
        }

        /// <summary>ブロックする</summary>
        public static void BlockRegistration(CharacterData characterInfo, Action success, Action failure)
        {
            Request(URL_BLOCK_ADD, characterInfo.characterUuid, success, failure);
        }

        /// <summary>ブロックを解除</summary>
        public static void BlockCancel(CharacterData characterInfo, Action success, Action failure)
        {
            Request(URL_BLOCK_DELETE, characterInfo.characterUuid, success, failure);
        }

        /// <summary>キャストに任命</summary>
        public static void CastAppointment(CharacterData characterInfo, Action success, Action failure)
        {
            Request(URL_CAST_APPOINTMENT, characterInfo.characterUuid, success, failure);
        }

        /// <summary>キャストを解任</summary>
        public static void CastDismissal(CharacterData characterInfo, Action success, Action failure)
        {
            Request(URL_CAST_DISMISSAL, characterInfo.characterUuid, success, failure);
        }

        /// <summary>ルームの権限を付ける</summary>
        public static void ChangeAuthorityAdd(string characterUuid, string name, Action success, Action failure)
        {
            Request(URL_AUTHORITY_ADD, characterUuid, success, failure);
        }

        /// <summary>ルームの権限を外す</summary>
        public static void ChangeAuthorityDelete(string characterUuid, string name, Action success, Action failure)
        {
            Request(URL_AUTHORITY_DELETE, characterUuid, success, failure);
        }

        /// <summary>
        /// ユーザーのフレンド・お気に入り・申請・ブロックの一覧を取る。一覧の無い種類は空で返す
        /// </summary>
        public static void RequestList(SocialType socialType, string characterUuid, Action<CharacterData[]> onList)
        {
            var webRequestManager = SingletonMonoBehaviour<WebRequestManager>.Instance;
            // Favorites are read from favoriteCharacterList of their own response type and return
            // before the switch.
            if (socialType == SocialType.Favorite)
            {
                webRequestManager.StartRequest(UserFavoriteListContainer.URL, WebRequestManager.ReceiveType.Json,
                    UserFavoriteListContainer.GetRequestData(characterUuid), () =>
                    {
                        var response = UserFavoriteListContainer.GetResponse(webRequestManager.JsonText);
                        // The ?. chain hands onList null when the text does not parse into a
                        // response or has no data, so callers must accept a null array.
                        onList(response?.__dat?.favoriteCharacterList);
                    });
                return;
            }

            string url;
            switch (socialType)
            {
                case SocialType.Friend:
                    url = URL_FRIEND_LIST;
                    break;
                case SocialType.Requested:
                    url = URL_FRIEND_REQUESTED_LIST;
                    break;
                case SocialType.Blocked:
                    url = URL_BLOCK_LIST;
                    break;
                default:
                    // Types with no list endpoint, such as Unkown, call onList(null) at once
                    // without any request. The callback therefore runs before RequestList returns.
                    onList(null);
                    return;
            }
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", characterUuid);
            webRequestManager.StartRequest(url, WebRequestManager.ReceiveType.Json, requestData, () =>
            {
                // The friend, requested and blocked lists all share SocialListResponse, which is
                // parsed from the manager's JsonText inside the callback.
                var response = UnityEngine.JsonUtility.FromJson<SocialListResponse>(webRequestManager.JsonText);
                onList(response?.__dat?.characterList);
            });
        }

        /// <summary>
        /// This is the common path for actions keyed only by the target: one field,
        /// target_character_uuid, then Send.
        /// </summary>
        private static void Request(string url, string characterUuid, Action success, Action failure)
        {
            BaseRequestData requestData = new BaseRequestData();
            requestData.AddField("target_character_uuid", characterUuid);
            Send(url, requestData, success, failure);
        }

        /// <summary>
        /// success is optional. A failed request calls failure when one is given; otherwise it
        /// calls WebRequestManager.DefaultFailureHandling with the error code and container.
        /// </summary>
        private static void Send(string url, BaseRequestData requestData, Action success, Action failure)
        {
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(url, WebRequestManager.ReceiveType.Json, requestData,
                () => success?.Invoke(),
                (errorCode, errorContainer) =>
                {
                    if (failure == null)
                    {
                        WebRequestManager.DefaultFailureHandling(errorCode, errorContainer);
                    }
                    else
                    {
                        failure();
                    }
                });
        }

        private static void Confirm(string title, string body, Action decide)
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
            // If the popup cannot be opened, nothing is sent and neither callback runs.
            if (popup == null)
            {
                return;
            }
            // OK runs decide, which sends the request. Cancel has no action, so choosing it sends
            // nothing. Both labels come from the localized system texts.
            popup.Initialize(title, body,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), decide, true, ""),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""));
        }
    }
}
