/*
 * Fetches the full inventory and defines the shapes it comes back in. ListAll.Request sends an
 * empty form to inventory/list/all through WebRequestManager. On success it parses the manager's
 * JsonText into an InventoryListResponse with item, avatar part and housing arrays that share the
 * ItemBase fields. Failures go through ErrorHandling: code -19700 opens a popup that lets the user
 * skip the failed request and go on, or clear the queue. Every other code falls back to the
 * manager's default handling. ItemListResponse and Item describe a separate item list layout with
 * per-item counts and a favorite flag.
 */
using System;
using UnityEngine;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Core.Language;

namespace Delta.Network.Container
{
    public class InventoryContainer : MonoBehaviour
    {
        #region all
        public static class ListAll
        {
            public const string URL = "inventory/list/all";

            /// <summary>
            /// レスポンスを取得する
            /// </summary>
            /// <param name="json"></param>
            /// <returns></returns>
            public static InventoryListResponse GetResponse(string json)
            {
                return JsonUtility.FromJson<InventoryListResponse>(json);
            }

            /// <summary>
            /// リクエスト
            /// </summary>
            /// <param name="success"></param>
            /// <param name="failure"></param>
            public static void Request(Action<InventoryListResponse> success, Action<int, ErrorContainer> failure = null)
            {
                // The success lambda reads the manager's shared JsonText rather than a passed
                // value, so it relies on that text still belonging to this request when the
                // callback runs.
                WebRequestManager.getInstance.StartRequest(
                    URL,
                    WebRequestManager.ReceiveType.Json,
                    GetRequestData(),
                    () =>
                    {
                        // A null success callback is allowed and skips parsing entirely.
                        if (null != success) success.Invoke(GetResponse(WebRequestManager.Instance.JsonText));
                    },
                    ErrorHandling);
            }

            /// <summary>
            /// リクエストデータ作成
            /// </summary>
            /// <returns></returns>
            public static BaseRequestData GetRequestData()
            {
                // Returns a fresh, empty form on every call.
                var data = new BaseRequestData();
                return data;
            }
        }
        #endregion
        #region Item
        [Serializable]
        public class ItemListResponse : BaseResponse
        {
            public ItemDataOld __dat;
        }

        [Serializable]
        public class ItemDataOld
        {
        public Item[] inventory;
        }
        #endregion
        [Serializable]
        public class Item
        {
			public int itemId;			//!< アイテム取得時
			public int inventoryId;
			public int totalCount;
			public int useCount;
			public bool isFavorite;		//!< お気に入り
			public int lastGetDateTime;	//!< 最終取得日
		}

        [Serializable]
        public class InventoryListResponse : BaseResponse
        {
            public InventoryData __dat;
        }

        [Serializable]
        public class InventoryData
        {
            public ItemData[] itemList;
            public AvatarPartsData[] avatarPartsList;
            public HousingData[] housingItemList;
        }

        /// <summary>
        /// アイテム
        /// </summary>
        [Serializable]
        public class ItemData : ItemBase
        {
            public int canUseNum;
        }

        /// <summary>
        /// アバターパーツ
        /// </summary>
        [Serializable]
        public class AvatarPartsData : ItemBase
        {
            public bool used;
        }

        /// <summary>
        /// ハウジング
        /// </summary>
        [Serializable]
        public class HousingData : ItemBase
        {
        }

        /// <summary>
        /// データ共通部
        /// </summary>
        [Serializable]
        public class ItemBase
        {
            public int instanceId;			//!< ルーム内で一意なアイテムごとのID
			public int mstId;				//!< アイテム固有のID
			public int useStatus;			//!< 装備状態等
			public int getTime;				//!< 使用期間等
		}

        /// <summary>
        /// エラー処理
        /// </summary>
        /// <param name="errCode">エラーコード</param>
        private static void ErrorHandling(int errCode, ErrorContainer err)
        {
            // Only -19700 is handled as recoverable; any other code, known or unknown, goes to
            // WebRequestManager.DefaultFailureHandling.
            switch (errCode)
            {
                case -19700: // 入手上限超え
                    {
						ErrorContinue(errCode, err);

						break;
                    }
                default:
                    WebRequestManager.DefaultFailureHandling(errCode, err);
                    break;
            }
        }
		
        /// <summary>
        /// エラーが発生したが、次のリクエストに進むことのできるエラーを表示し、進むか止めるかの選択を行う
        /// </summary>
        /// <param name="api"></param>
        /// <param name="err"></param>
        private static void ErrorContinue(int api, ErrorContainer err)
        {
            // The popup shows the server's own message and code from err, not a localized text.
            var popup = ErrorPopup.CreateTypeAPI(err.errMsg, err.errCode);
			
			// The first handler calls FailedNextRequest to move past the failed request and then
			// closes the popup. The second clears the queued requests and does not close the popup
			// here.
			popup.ContinueButtonSetting(
				(UiColliderBase _continue) =>
				{
					WebRequestManager.Instance.FailedNextRequest();
					popup.Close(null);
					return;
				} ,
				(UiColliderBase title) =>
				{
					WebRequestManager.Instance.ClearRequests();
					return;
				});

        }

    }
}
