/*
 * Camera menu window. Initialize binds its five buttons, and Open shows the authority section only
 * for users at or above the privileged room authority. Every button ends by closing the window
 * with a sound. Before closing, the photo button switches the non-VR move controller into photo
 * mode and opens the project's camera UI.
 */
using UnityEngine;
using Delta.Ui.Common;
using Delta.Avatar;
using Delta.Device;
using Delta.Core.Utility;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    public class MenuCamera : MenuBase
    {
        [SerializeField]
        private UiColliderCallbacker close = default;

        [SerializeField]
        private UiColliderCallbacker photo = default;

        [SerializeField]
        private UiColliderCallbacker hakosuko = default;

        [SerializeField]
        private UiColliderCallbacker presence = default;

        [SerializeField]
        private UiColliderCallbacker authority = default;

        [SerializeField]
        private GameObject authorityTitleObject = default;

        [SerializeField]
        private GameObject authorityButtonObject = default;

        /// <summary>
        /// Null when MoveController.Instance is not a MoveControllerNonVR, which is why the photo
        /// handler calls through it with ?.
        /// </summary>
        private MoveControllerNonVR moveController = null;

        public override void Initialize(string option = null)
        {
            moveController = MoveController.Instance as MoveControllerNonVR;
            close.Callback = OnClose;
            photo.Callback = OnPhoto;
            hakosuko.Callback = OnHakosuko;
            presence.Callback = OnPresence;
            authority.Callback = OnAuthority;
        }

        public override void Open()
        {
            // 特権メニュー切り替え
            var isShowAuthorityMenu = (int)UserInfoManager.Instance.userRoomAuthority >= (int)Delta.Network.Container.ChangeRoomUserAuthorityList.RoomUserAuthorityFlag.特権;
            authorityTitleObject?.SetActive(isShowAuthorityMenu);
            authorityButtonObject?.SetActive(isShowAuthorityMenu);
            base.Open();
        }

        /// <summary>
        /// ウインドウ閉じる音 ＆ 閉じるを実行
        /// </summary>
        /// <param name="onClickClose"></param>
        private void CloseWindow(bool onClickClose)
        {
            // The close button gets the cancel sound, and every other handler passes false and
            // gets the OK sound.
            IWAudioManager.Instance.PlaySound(onClickClose ? "se_common_cancel" : "se_common_ok");

            Close();

        }

        private void OnClose()
        {
            CloseWindow(true);
        }

        private void OnPhoto()
        {
            // Only devices whose enum value is QuestVR2D or higher and that are not in 3D UI mode
            // enter photo mode here. Left-hand gimmick selection is turned off, a smartphone hides
            // its other joystick UI, and the camera mode becomes Photo.
            if (DeviceTypeManager.Instance.device >= DeviceTypeManager.Device.QuestVR2D && !DeviceTypeManager.Instance.ui3D)
            {
                DeviceTypeManager.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = false;

                if (DeviceTypeManager.Instance.device == DeviceTypeManager.Device.Smartphone)
                {
                    (moveController as MoveControllerSmartphone).HideOtherJoyStickUI();
                }
                moveController?.ChangeCameraMode(CameraMode.Photo);
            }

            // Pike uses its own camera UI manager. Any other project id shows no camera UI, but
            // the window still closes.
            switch (AppConfig.projectId)
            {
                case AppConfig.ProjectId.Delta:
                case AppConfig.ProjectId.Life:
                case AppConfig.ProjectId.Chemistry:
                    SingletonMonoBehaviour<CameraUIManager>.Instance.ShowCurrentCameraUI();
                    break;
                case AppConfig.ProjectId.Pike:
                    //pikeの場合
                    SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.ShowCurrentCameraUI();
                    break;
            }

            CloseWindow(false);
        }

        private void OnHakosuko()
        {
            CloseWindow(false);
        }

        private void OnPresence()
        {
            CloseWindow(false);
        }

        private void OnAuthority()
        {
            CloseWindow(false);
        }
    }
}
