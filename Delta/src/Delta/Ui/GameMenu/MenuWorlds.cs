/*
 * Refreshes the worlds page of the game menu by passing the current user's joined room info to the
 * WorldDetail view.
 */
using UnityEngine;

using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ゲームメニューのワールドのページ。入室中のワールドの詳細を出す
    /// </summary>
    public class MenuWorlds : PopupBase
    {
        [SerializeField] private WorldDetail worldDetail = null;

        /// <summary>
        /// 入室中のワールドの詳細を出し直す
        /// </summary>
        public void Initialize()
        {
            var joinRoomInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo;
            // When there is no join info or no detail view, nothing is redrawn and the detail
            // keeps what it showed before.
            if (worldDetail != null && joinRoomInfo != null)
            {
                worldDetail.InitializeRoom(joinRoomInfo);
            }
        }
    }
}
