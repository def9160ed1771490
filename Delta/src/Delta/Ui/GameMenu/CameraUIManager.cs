using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Network.RealTime;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// カメラモードのUI: header, middle and bottom button rows, shutter and its self timer, name
    /// plate and UI switches, the preview and the handheld photo camera. The Pike project uses
    /// CaldatraCameraUIManager instead.
    /// </summary>
    public class CameraUIManager : SingletonMonoBehaviour<CameraUIManager>
    {
        [SerializeField] private GameObject buttonList;
        [SerializeField] private UiColliderCallbacker namePlate;
        [SerializeField] private UiColliderCallbacker uiSwitch;

        // ヘッダー部分
        [SerializeField] private GameObject[] headerUIObjects = new GameObject[0];
        // 中盤 ボタン列部分
        [SerializeField] private GameObject[] middleUIObjects = new GameObject[0];
        // フッター ボタン列部分
        [SerializeField] private GameObject[] bottomUIObjects = new GameObject[0];

        // シャッターボタン
        [SerializeField] private GameObject shutterUIObject;
        // UI表示のトグルボタン
        [SerializeField] private GameObject uiDispayToggleUI;
        // UI非表示時の仮の消去ボタン
        [SerializeField] private GameObject closeButtonUI;
        // VR用の消去ボタン
        [SerializeField] private GameObject vrCloseButtonUI;

        // ショトタイマーの時間
        [SerializeField] private int[] shutterTimerSecList = new int[] { 0, 3, 5, 10 };
        // ショトタイマーの背景
        [SerializeField] private GameObject shutterTimerSecObject;
        // ショトタイマーの時間テキスト
        [SerializeField] private Text shutterTimerSecText;

        [SerializeField] private PhotoPreview photoPreview;
        public PhotoPreview PhotoPreview { get { return photoPreview; } }

        [SerializeField] private CameraShutter cameraShutter;

        [SerializeField] private Button timerButton;
        [SerializeField] private Button shutterButton;
        [SerializeField] private Button namePlateButton;

        [SerializeField] private GameObject photoCameraViewObject;
        [SerializeField] private Camera photoCamera;
        public Camera PhotoCamera { get { return photoCamera; } }

        [SerializeField] private GameObject handle;

        private int currentSutterTimerIndex = 0;

        bool isCamNamePlate = true;

        /// <summary>
        /// VR without the 3D UI: the camera UI is a panel in front of the head.
        /// </summary>
        bool IsVRPanel
        {
            get { return SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D; }
        }

        // カメラシャッターが使用可能に
        public void EnableShutterButton()
        {
            shutterButton.interactable = true;
        }

        // カメラシャッター使用不可に
        public void DisableShutterButton()
        {
            shutterButton.interactable = false;
        }

        // カメラのセルフタイム設定が選択可能に
        public void EnableShutterTimerButton()
        {
            timerButton.interactable = true;
        }

        // カメラのセルフタイム設定が選択不可に
        public void DisableShutterTimerButton()
        {
            timerButton.interactable = false;
        }

        // 現在のショットタイマーの残り時間を返す
        public int GetCurrentShutterTimerSec()
        {
            return shutterTimerSecList[currentSutterTimerIndex];
        }

        // ショットタイマーの残り時間のテキストを変更. Zero or below hides the countdown.
        public void ChangeShutterTimerSecText(int sec)
        {
            bool isActive = 0 < sec;
            shutterTimerSecObject.SetActive(isActive);
            shutterTimerSecText.gameObject.SetActive(isActive);
            if (isActive)
            {
                shutterTimerSecText.text = sec.ToString();
            }
        }

        // 現在のショットタイマーの残り時間のテキストを切り替え
        public void SetCurrentShutterTimerSecText()
        {
            ChangeShutterTimerSecText(shutterTimerSecList[currentSutterTimerIndex]);
        }

        public void ShowCurrentCameraUI()
        {
            buttonList?.SetActive(true);
            shutterUIObject.SetActive(true);
            uiDispayToggleUI.SetActive(true);
            SetActiveAll(headerUIObjects, true);
            SetActiveAll(middleUIObjects, true);
            SetActiveAll(bottomUIObjects, true);

            // On the world-space path the handheld camera, its view and the VR close button are
            // shown in place of the regular close button.
            bool worldSpace = !IsVRPanel;
            photoCameraViewObject.SetActive(worldSpace);
            photoCamera.gameObject.SetActive(worldSpace);
            handle.SetActive(worldSpace);
            closeButtonUI.SetActive(!worldSpace);
            vrCloseButtonUI.SetActive(worldSpace);
        }

        void HideCameraUI()
        {
            SetActiveAll(headerUIObjects, false);
            SetActiveAll(middleUIObjects, false);
            SetActiveAll(bottomUIObjects, false);

            // Deactivating the camera UI does not close the MainMenu windows, so they are closed
            // here.
            if (MainMenu.Instance != null)
            {
                if (MainMenu.Instance.Emote.isActiveAndEnabled) MainMenu.Instance.Emote.Close();
                if (MainMenu.Instance.Pose.isActiveAndEnabled) MainMenu.Instance.Pose.Close();
                if (MainMenu.Instance.Filter.isActiveAndEnabled) MainMenu.Instance.Filter.Close();
            }

            buttonList?.SetActive(false);
            shutterUIObject.SetActive(false);
            closeButtonUI.SetActive(false);
            uiDispayToggleUI.SetActive(false);
            photoCameraViewObject.SetActive(false);
            photoCamera.gameObject.SetActive(false);
            handle.SetActive(false);
            vrCloseButtonUI.SetActive(false);
        }

        static void SetActiveAll(GameObject[] objects, bool active)
        {
            foreach (var uiObj in objects)
            {
                uiObj?.SetActive(active);
            }
        }

        public void DisableFocusMode()
        {
            ShowCurrentCameraUI();

            // デスクトップの時はフォーカスモードでもUIを表示する
            if (IsVRPanel)
            {
                MainMenu.Instance.HudArea.SetActive(true);
            }
        }

        /// <summary>
        /// VRの板を頭の前に出す. It starts from the world's centre so it does not fly off when
        /// the head follow starts.
        /// </summary>
        public void VRUIMoveFront()
        {
            transform.position = Vector3.zero;
            HeadFrontMove headFrontMove = gameObject.GetComponent<HeadFrontMove>();
            if (!headFrontMove)
            {
                headFrontMove = gameObject.AddComponent<HeadFrontMove>();
            }
            headFrontMove.SetMoveFront(MoveManager.Instance.HeadObj, 1, MoveManager.Instance.HeadObj.position.y);
        }

        public void OnExitCameraMode()
        {
            if (MainMenu.Instance != null)
            {
                // Pose and filter are reset so the next camera session starts with none.
                MainMenu.Instance.Pose.EndCoroutine();
                MainMenu.Instance.Filter.NoneFilterSet();

                if (IsVRPanel)
                {
                    MainMenu.Instance.ShowBottomUIs();
                    MainMenu.Instance.ShowTopUIs();
                }
            }

            HideCameraUI();
            photoPreview.HidePreview(false);
            cameraShutter.OnExitCameraMode();
            if (SingletonMonoBehaviour<MoveManager>.Instance != null)
            {
                SingletonMonoBehaviour<MoveManager>.Instance.IsPose = false;
            }
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                (MoveController.Instance as MoveControllerSmartphone)?.ShowOtherJoyStickUI();
            }
        }

        public void SetUISwitch(bool flag)
        {
            uiSwitch.SwitchButtonEnabled(flag);
        }

        public void UpdateCameraNamePlateEnable(CameraViewType viewType)
        {
            // Camera name plates apply only to the third-person view.
            if (viewType == CameraViewType.Tps)
            {
                if (AppConfig.Instance.showPlayerNamePlate && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                {
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(isCamNamePlate, true);
                }
                if (AppConfig.Instance.showOtherNamePlate)
                {
                    SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(isCamNamePlate);
                }
            }
        }

        /// <summary>
        /// The name plate button is usable in the third-person view when either name plate type
        /// is enabled in the config.
        /// </summary>
        public void CameraNamePlateButtonSet(CameraViewType viewType)
        {
            namePlateButton.interactable = viewType == CameraViewType.Tps
                && (AppConfig.Instance.showPlayerNamePlate || AppConfig.Instance.showOtherNamePlate);
        }

        /// <summary>
        /// ネームプレートボタン: the button lights while name plates are hidden.
        /// </summary>
        public void OnNamePlate()
        {
            namePlate.SwitchButtonEnabled(isCamNamePlate);
            isCamNamePlate = !isCamNamePlate;
        }
    }
}
