using UnityEngine;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// エリアメンバー画面: the room user list beside a profile. In a request mode a pick in the
    /// list shows that user's profile here, with the request of the mode.
    /// </summary>
    public class PopupAreaMember : PopupBase
    {
        [SerializeField] private RoomUserList roomUserList;
        [SerializeField] private ProfilePopup profile;

        private ProfilePopup.Mode mode_ = ProfilePopup.Mode.Normal;

        // The list fetches the room's users when the popup opens (its PopupOpen, which MenuBase does not call).
        protected override System.Collections.IEnumerator Init()
        {
            roomUserList?.PopupOpen();
            yield break;
        }

        public void Initialize(ProfilePopup.Mode mode)
        {
            mode_ = mode;
            if (roomUserList != null)
            {
                roomUserList.profilePopupMode = mode;
                roomUserList.popupAreaMember = this;
            }
        }

        /// <summary>
        /// 表示するプロフィールのユーザーを変更
        /// </summary>
        public void ChangeCharacterUUID(string characterUuid)
        {
            if (profile != null)
            {
                profile.gameObject.SetActive(true);
                profile.Initialize(characterUuid, mode_);
            }
        }

        public void UpdateUserBaseInfoDisplay(string uuid = null)
        {
            if (roomUserList != null)
            {
                roomUserList.UpdateUserBaseInfoDisplay(uuid);
            }
        }
    }
}
