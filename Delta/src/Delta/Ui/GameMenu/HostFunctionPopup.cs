/*
 * Lets a host appoint or dismiss the shown character as a cast. Initialize binds two buttons to
 * SocialManager requests. On success the room's staff list in RoomInfoManager is updated first,
 * then SetCastIcon refreshes the profile badge and the name plate and closes the popup. The
 * failure callbacks are null, so nothing in this class reacts to a failed request.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// プロフィールから開くホスト機能(キャストの任命・解任)のポップアップ
    /// </summary>
    public class HostFunctionPopup : PopupBase
    {
        [SerializeField] private Text userName = null;
        [SerializeField] private UiColliderCallbacker castAppointmentButton = null;
        [SerializeField] private UiColliderCallbacker castDismissalButton = null;

        /// <summary>
        /// Read by the button callbacks at press time, so they hold the target from the latest
        /// Initialize.
        /// </summary>
        private CharacterData characterInfo_;
        private UserBaseInfoDisplayController userBaseInfoDisplayController_;

        /// <summary>
        /// 対象のユーザーを設定する
        /// </summary>
        public void Initialize(string characterUuid, CharacterData characterInfo, UserBaseInfoDisplayController userBaseInfoDisplayController)
        {
            characterInfo_ = characterInfo;
            userBaseInfoDisplayController_ = userBaseInfoDisplayController;
            if (userName != null)
            {
                userName.text = characterInfo.name;
            }
            if (castAppointmentButton != null)
            {
                castAppointmentButton.ClearCallback();
                // Appointment records the character as a Cast staff entry with Guest grade.
                castAppointmentButton.Callback = () => SocialManager.CastAppointment(characterInfo_, () =>
                {
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.AddStaffInfos(new StaffInfo(StaffInfo.RoleId.Cast, StaffInfo.GradeId.Guest, characterInfo_.characterUuid, characterInfo_.name));
                    SetCastIcon(UserBaseInfoDisplayController.IconId.Cast);
                }, null);
            }
            if (castDismissalButton != null)
            {
                castDismissalButton.ClearCallback();
                castDismissalButton.Callback = () => SocialManager.CastDismissal(characterInfo_, () =>
                {
                    // Dismissal removes the staff entry stored under this character's UUID.
                    SingletonMonoBehaviour<RoomInfoManager>.Instance.DeleteStaffInfos(characterInfo_.characterUuid);
                    SetCastIcon(UserBaseInfoDisplayController.IconId.None);
                }, null);
            }
        }

        /// <summary>
        /// 任命・解任の後: the room's casts (RoomInfoManager) already changed, the profile's badge and the avatars' name plates follow
        /// </summary>
        private void SetCastIcon(UserBaseInfoDisplayController.IconId iconId)
        {
            // The profile controller may be null, and then only the name plates are refreshed.
            userBaseInfoDisplayController_?.SetIcon(iconId);
            SingletonMonoBehaviour<MainScene>.Instance.UpdateUserBaseInfoDisplay(characterInfo_.characterUuid);
            Close();
        }
    }
}
