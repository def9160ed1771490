/*
 * Drives the in-game photo camera overlay: it shows and hides groups of button rows, the shutter
 * and self-timer, the name-plate and focus-mode toggles, and the pose, emote and filter windows
 * owned by MainMenu. Awake runs Init, which localizes texts, fills in missing components, converts
 * the canvas to world space when the device test passes, wires button callbacks in InitUIs and
 * finally hides everything. Camera-mode code then calls ShowCameraUI or ShowCurrentCameraUI to
 * display the layout for a CameraMode. The close buttons leave through
 * CameraModeManager.ExitCameraMode, handing it OnExitCameraMode. In world-space layouts the flag
 * isMoveUIsVR, set by ShowCameraUI and cleared by HideCameraUI, makes LateUpdate keep the side
 * windows beside the camera every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Network.RealTime;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    public class CaldatraCameraUIManager : SingletonMonoBehaviour<CaldatraCameraUIManager>
    {
        public enum MenuWindow
        {
            Filter,
            Pose,
            Emote,
            Max
        }

        /// <summary>
        /// Layout handed to SetWorldSpaceMenu: the menu_ fields go to the canvas RectTransform
        /// itself, and position, rotation and scale go to its first child.
        /// </summary>
        public struct MenuWorldSpaceParam
        {
            public Vector3 menu_position;
            public Vector2 menu_sizeDelta;
            public Vector3 menu_scale;
            public Vector3 position;
            public Vector3 rotation;
            public Vector3 scale;
        }

        [SerializeField] private GameObject buttonList;
        /// <summary>
        /// Collider-driven buttons; InitUIs assigns each one's Callback, and SwitchButtonEnabled is
        /// called on them to reflect an on or off state.
        /// </summary>
        [SerializeField] private UiColliderCallbacker close;
        [SerializeField] private UiColliderCallbacker vrclose;
        [SerializeField] private UiColliderCallbacker pose;
        [SerializeField] private UiColliderCallbacker emote;
        [SerializeField] private UiColliderCallbacker filter;
        [SerializeField] private UiColliderCallbacker timer;
        /// <summary>
        /// Active while the shot timer is off, as set in ToggleShutterTimerSecond.
        /// </summary>
        [SerializeField] private GameObject timerIcon;
        [SerializeField] private UiColliderCallbacker namePlate;
        [SerializeField] private UiColliderCallbacker uiSwitch;
        [SerializeField] private UiColliderCallbacker freeCam;
        [SerializeField] private UiColliderCallbacker fixedCam1;
        [SerializeField] private UiColliderCallbacker fixedCam2;
        [SerializeField] private UiColliderCallbacker fixedCam3;

        [SerializeField, Tooltip("EmoteWindow表示時の左方向へのオフセット値")]
        float uiOffset = 550;

        /// <summary>
        /// Its local x is forced back to 0 in every Update, so this reference must be assigned.
        /// </summary>
        [SerializeField] private RectTransform uiOffsetTrans = null;

        // ヘッダー部分
        [SerializeField] private GameObject headerUIlist;
        /// <summary>
        /// Null entries in this array and the other row arrays are skipped by the show and hide
        /// loops.
        /// </summary>
        [SerializeField] private GameObject[] headerUIObjects;

        // 中盤 ボタン列部分
        [SerializeField] private GameObject[] middleUIObjects;

        // フッター ボタン列部分
        [SerializeField] private GameObject[] bottomUIObjects;

        // シャッターボタン
        [SerializeField] private GameObject shutterUIObject;

        // UI表示のトグルボタン
        [SerializeField] private GameObject uiDispayToggleUI;

        // UI非表示時の仮の消去ボタン
        [SerializeField] private GameObject closeButtonUI;

        // VR用の消去ボタン
        [SerializeField] private GameObject vrCloseButtonUI;

        // 権利表示用UI
        [SerializeField] private GameObject authorityUI;

        // ショトタイマーの時間
        [SerializeField] private int[] shutterTimerSecList = new int[] { 0, 3, 5, 10 };

        // ショトタイマーの背景
        [SerializeField] private GameObject shutterTimerSecObject;

        // ショトタイマーの時間テキスト
        [SerializeField] private Text shutterTimerSecText;

        /// <summary>
        /// Hidden again by OnUISwitch when entering focus mode and by OnExitCameraMode.
        /// </summary>
        [SerializeField] private PhotoPreview photoPreview;
        public PhotoPreview PhotoPreview { get { return photoPreview; } }

        [SerializeField] private CameraShutter cameraShutter;
        public CameraShutter CameraShutter { get { return cameraShutter; } }

        [SerializeField] private Button timerButton;
        [SerializeField] private Button shutterButton;
        [SerializeField] private Button namePlateButton;

        /// <summary>
        /// The view object, photoCamera and handle are shown only in world-space layouts
        /// (ShowCameraUI, EnableFocusMode), and HideCameraUI turns them off on every device.
        /// </summary>
        [SerializeField] private GameObject photoCameraViewObject;
        [SerializeField] private Camera photoCamera;
        public Camera PhotoCamera { get { return photoCamera; } }

        [SerializeField] private GameObject handle;
        public GameObject Handle { get { return handle; } }

        /// <summary>
        /// Index into shutterTimerSecList. Index 0 counts as timer off for the icon and button
        /// state, whatever value is stored there; with the default list {0, 3, 5, 10} that is 0
        /// seconds. The list must not be empty, because the index wraps with a modulo by its
        /// length.
        /// </summary>
        private int currentSutterTimerIndex = 0;
        int defaultSutterTimerSecond;

        /// <summary>
        /// Pressing it calls OnInOut to turn the photo camera around; its objects appear only in
        /// the world-space branch of ShowCameraUI.
        /// </summary>
        [SerializeField] private UiColliderCallbacker in_out;
        [SerializeField] private GameObject in_outUIObjects;
        /// <summary>
        /// Whether name plates should appear in camera view. Init sets it to true, OnNamePlate
        /// flips it, and UpdateCameraNamePlateEnable applies it to avatars.
        /// </summary>
        bool isCamNamePlate;
        public bool IsCamNamePlate
        {
            get { return isCamNamePlate; }
            set { isCamNamePlate = value; }
        }
        /// <summary>
        /// Written only by EnableFocusMode and DisableFocusMode; OnUISwitch reads it to pick the
        /// direction of the toggle.
        /// </summary>
        bool isFocusMode;
        public bool IsFocusMode
        {
            get { return isFocusMode; }
        }

        /// <summary>
        /// Starts true, and Init also hides the UI. ShowCameraUI clears it and HideCameraUI sets
        /// it. Focus mode leaves it true, because EnableFocusMode runs HideCameraUI first.
        /// </summary>
        bool isHide = true;
        public bool IsHide
        {
            get { return isHide; }
        }

        bool isMoveButtonUIs = false;
        /// <summary>
        /// Set by the world-space branch of ShowCameraUI and cleared by HideCameraUI; while set,
        /// LateUpdate calls MoveUIsVR.
        /// </summary>
        bool isMoveUIsVR = false;

        MoveControllerNonVR nonVRMoveController = null;

        /// <summary>
        /// Ordered by the TEXT_UI_PIXIVCAMERAUI enum. Init passes it to SetUITexts together with
        /// that enum's names, so keep the array order in step with the enum.
        /// </summary>
        [SerializeField,EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PIXIVCAMERAUI))] 
        private Text[] localizeTexts;

        const int MOVE_BUTTON = 570;
        const float CREATED_WIDTH = 1920f;

        /// <summary>
        /// Field-of-view bounds and step in degrees. ZoomIn and ZoomOut refuse any step that would
        /// reach or pass a bound.
        /// </summary>
        float MAXFOVCAMERA = 120f;
        float MINFOVCAMERA = 30f;
        float ZOOMSPPED = 0.5f;
        /// <summary>
        /// In projects other than Pike the object is deactivated, but base.Awake and Init still run
        /// in this call, so the serialized references must be valid there as well.
        /// </summary>
        protected override void Awake()
        {
            if(AppConfig.projectId != AppConfig.ProjectId.Pike)
            {
                this.gameObject.SetActive(false);
            }
            base.Awake();

            Init();
        }

        /// <summary>
        /// Order matters here. The world-space conversion runs before the callbacks are wired and
        /// before HideCameraUI, which leaves every group hidden and closes any open MainMenu
        /// window. The name-plate flag starts true while its button shows off.
        /// </summary>
        void Init()
        {
            Singleton<LocalizeTextManager>.Instance.SetUITexts(
                transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PIXIVCAMERAUI))
            );

            // Fallbacks for empty Inspector slots: the shutter is taken from this object and the
            // button from the shutter object. Later code uses both without null checks.
            if(cameraShutter == null)
            {
                cameraShutter = GetComponent<CameraShutter>();
            }

            if (shutterButton == null)
            {
                shutterButton = shutterUIObject.GetComponent<Button>();
            }

            currentSutterTimerIndex = 0;
            SetDefaultShutterTimerSec();

            // The as cast leaves this null when the current controller is not a
            // MoveControllerNonVR.
            nonVRMoveController = MoveController.Instance as MoveControllerNonVR;

            // The world-space layout applies to VR devices (ordered before VR) and to any device that uses 3D UI.
            // The same test guards the world-space branches in ShowCameraUI, HideCameraUI,
            // LateUpdate, OnInOut and the zoom methods, so change them together.
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                // The canvas is 1920x1080 units at scale 0.0005, so it spans 0.96 by 0.54 world
                // units. The child panel keeps the same size with no offset or rotation and unit
                // scale.
                MenuWorldSpaceParam worldSpaceParam;
                worldSpaceParam.menu_position = Vector3.zero;
                worldSpaceParam.menu_sizeDelta = new Vector2(1920f, 1080f);
                worldSpaceParam.menu_scale = new Vector3(0.0005f, 0.0005f, 0.0005f);

                worldSpaceParam.position = new Vector3(0f, 0f, 0f);
                worldSpaceParam.rotation = new Vector3(0f, 0f, 0f);
                worldSpaceParam.scale = new Vector3(1f, 1f, 1f);

                SetWorldSpaceMenu(this.gameObject, SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_, worldSpaceParam);
            }

            InitUIs();

            HideCameraUI();
            IsCamNamePlate = true;
            SetUINamePlate(false);
        }

        /// <summary>
        /// Callbacks are assigned, not added, so running this again replaces the earlier handlers
        /// instead of stacking them.
        /// </summary>
        void InitUIs()
        {
            // カメラ消去ボタン
            close.Callback = () =>
            {
                // When no CameraModeManager exists, getInstance?. turns the press into a no-op.
                // OnExitCameraMode is passed along as a callback.
                SingletonMonoBehaviour<CameraModeManager>.getInstance?.ExitCameraMode(OnExitCameraMode);
            };
            // カメラ消去ボタン(VR)
            vrclose.Callback = () =>
            {
                SingletonMonoBehaviour<CameraModeManager>.getInstance?.ExitCameraMode(OnExitCameraMode);
            };
            // ポーズボタン
            pose.Callback = OnSelectPose;
            // エモートボタン
            emote.Callback = OnSelectEmote;
            // フィルターボタン
            filter.Callback = OnSelectFilter;
            // ショットタイマーボタン
            timer.Callback = ToggleShutterTimerSecond;
            // プレイヤーネームプレートの表示ボタン
            namePlate.Callback = OnNamePlate;
            // UI表示の切り替えボタン
            uiSwitch.Callback = OnUISwitch;
            // 未使用
            freeCam.Callback = OnFreeCam;
            // 未使用（撮影モードを切り替えるトグルボタン）
            in_out.Callback = OnInOut;
            // カメラ目線ボタン
            fixedCam1.Callback = () => OnFixedCam(0);
            // Each fixed-camera button passes its own index, 0 to 2.
            fixedCam2.Callback = () => OnFixedCam(1);
            fixedCam3.Callback = () => OnFixedCam(2);
        }

        /// <summary>
        /// Only x is reset; y and z keep whatever was written to them. Any other code that sets
        /// this transform's x is overridden every frame.
        /// </summary>
        void Update()
        {
            // 左右にズレるのでキャンセル
            Vector3 pos = uiOffsetTrans.localPosition;
            pos.x = 0;
            uiOffsetTrans.localPosition = pos;
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so MoveUIsVR places the side windows
        /// from this object's final position for that frame.
        /// </summary>
        void LateUpdate()
        {
            if( SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                if (isMoveUIsVR)
                {
                    MoveUIsVR();
                }
            }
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

        // カメラのセルフタイム残り時間UIを描画するか
        void SetEnableShutterTimerUI(bool enable)
        {
            shutterTimerSecObject.SetActive(enable);
            shutterTimerSecText.gameObject.SetActive(enable);
        }

        // セルフタイム設定を初期状態に戻す
        public void SetDefaultShutterTimerSec()
        {
            // Resets only the index and the countdown display. timerIcon and the timer button keep
            // the state that ToggleShutterTimerSecond last gave them.
            SetEnableShutterTimerUI(false);
            currentSutterTimerIndex = 0;
        }

        // ポーズウィンドウの描画
        public void OnSelectPose()
        {
            // Acts as a toggle. Opening Pose closes Emote and Filter if they are open, and each
            // button's on look follows its window. HideCameraUI also calls this to close an open
            // Pose window.
            if (!MainMenu.Instance.Pose.isActiveAndEnabled)
            {
                MainMenu.Instance.Pose.Open();
                SetButtonEnabled(pose, true);
                // 他のウィンドウが出てたら消す
                if (MainMenu.Instance.Emote.isActiveAndEnabled)
                {
                    MainMenu.Instance.Emote.Close();
                    SetButtonEnabled(emote, false);
                }
                if (MainMenu.Instance.Filter.isActiveAndEnabled)
                {
                    MainMenu.Instance.Filter.Close();
                    SetButtonEnabled(filter, false);
                }
            }
            else
            {
                MainMenu.Instance.Pose.Close();
                SetButtonEnabled(pose, false);
            }
            MoveButtonUIs();
        }

        // エモートウィンドウの描画
        public void OnSelectEmote()
        {
            // Same toggle scheme as OnSelectPose, with Emote as the window that stays open.
            if (!MainMenu.Instance.Emote.isActiveAndEnabled)
            {
                MainMenu.Instance.Emote.Open();
                SetButtonEnabled(emote, true);
                // 他のウィンドウが出てたら消す
                if (MainMenu.Instance.Pose.isActiveAndEnabled)
                {
                    MainMenu.Instance.Pose.Close();
                    SetButtonEnabled(pose, false);
                }
                if (MainMenu.Instance.Filter.isActiveAndEnabled)
                {
                    MainMenu.Instance.Filter.Close();
                    SetButtonEnabled(filter, false);
                }
            }
            else
            {
                MainMenu.Instance.Emote.Close();
                SetButtonEnabled(emote, false);
            }
            MoveButtonUIs();
        }

        // フィルターウィンドウの描画
        public void OnSelectFilter()
        {
            // Same toggle scheme as OnSelectPose, with Filter as the window that stays open.
            if (!MainMenu.Instance.Filter.isActiveAndEnabled)
            {
                MainMenu.Instance.Filter.Open();
                SetButtonEnabled(filter, true);
                // 他のウィンドウが出てたら消す
                if (MainMenu.Instance.Emote.isActiveAndEnabled)
                {
                    MainMenu.Instance.Emote.Close();
                    SetButtonEnabled(emote, false);
                }
                if (MainMenu.Instance.Pose.isActiveAndEnabled)
                {
                    MainMenu.Instance.Pose.Close();
                    SetButtonEnabled(pose, false);
                }
            }
            else
            {
                MainMenu.Instance.Filter.Close();
                SetButtonEnabled(filter, false);
            }
            MoveButtonUIs();
        }

        // ショットタイマーの残り時間を段階的に切り替える（0, 3, 5, 10）
        public void ToggleShutterTimerSecond()
        {
            // Steps through the list and wraps. With the default list, index 3 (10 s) becomes (3 +
            // 1) % 4 = 0, which is 0 s: the countdown UI hides, timerIcon becomes active and the
            // timer button shows off.
            currentSutterTimerIndex = (currentSutterTimerIndex + 1) % shutterTimerSecList.Length;

            SetCurrentShutterTimerSecText();

            // ショットタイマーのOn/Offに応じてタイマーアイコンを灰色のままに変更するため、
            // 消灯させたい時にアクティブ、点灯させたい時に非アクティブになるアイコンのため ! 式
            timerIcon.SetActive(currentSutterTimerIndex == 0);

            // The button shows on for any index other than 0.
            timer.SwitchButtonEnabled(currentSutterTimerIndex != 0);
        }

        // 現在のショットタイマーの残り時間を返す
        public int GetCurrentShutterTimerSec()
        {
            // Returns the seconds configured at the current index, which is 0 with the default
            // list when the timer is off.
            return shutterTimerSecList[currentSutterTimerIndex];
        }

        // ショットタイマーの残り時間のテキストを変更
        public void ChangeShutterTimerSecText(int sec)
        {
            // Zero or a negative value hides the background and the text. For example, 0 hides
            // both, while 5 shows them with the text "5".
            bool isActive = 0 < sec;
            SetEnableShutterTimerUI(isActive);
            if (isActive)
            {
                shutterTimerSecText.text = sec.ToString();
            }
        }

        // 現在のショットタイマーの残り時間のテキストを切り替え
        public void SetCurrentShutterTimerSecText()
        {
            int sec = shutterTimerSecList[currentSutterTimerIndex];
            ChangeShutterTimerSecText(sec);
        }

        /// <summary>
        /// Common items are turned on first, then the mode switch runs, then the world-space block.
        /// That block overrides the mode: it shows all three rows, hides the rights display, swaps
        /// the flat close button for the VR one, and starts window following.
        /// </summary>
        public void ShowCameraUI(CameraMode mode)
        {
            buttonList?.SetActive(true);
            shutterUIObject.SetActive(true);
            uiDispayToggleUI.SetActive(true);
            closeButtonUI.SetActive(true);

            // Authority shows the rights display with no header. CaldatraPhoto shows every button
            // row. Any other mode keeps only the common items enabled above.
            switch(mode)
            {
                case CameraMode.Authority:
                    HideHeaderUIs();
                    closeButtonUI.SetActive(true);
                    authorityUI.SetActive(true);
                    break;
                case CameraMode.CaldatraPhoto:
                    ShowHeaderUIs();
                    ShowMiddleUIs();
                    ShowBottomUIs();
                    authorityUI.SetActive(false);
                    break;
            }


            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                photoCameraViewObject.SetActive(true);
                photoCamera.gameObject.SetActive(true);
                handle.SetActive(true);
                ShowHeaderUIs();
                ShowMiddleUIs();
                ShowBottomUIs();
                in_outUIObjects.SetActive(true);
                authorityUI.SetActive(false);
                closeButtonUI.SetActive(false);
                vrCloseButtonUI.SetActive(true);
                isMoveUIsVR = true;
            }

            isHide = false;
        }

        public void ShowCurrentCameraUI()
        {
            // CurrentCameraMode is read at call time, so DisableFocusMode restores the layout for
            // whichever mode is active then.
            ShowCameraUI(CameraModeManager.CurrentCameraMode);
        }

        /// <summary>
        /// Also works when MainMenu.Instance is null, as during Init; window handling is then
        /// skipped.
        /// </summary>
        public void HideCameraUI()
        {
            HideHeaderUIs();
            HideMiddleUIs();
            HideBottomUIs();

            if (MainMenu.Instance != null)
            {
                // Calling a toggle handler on a window that is open closes it and switches its
                // button off.
                if (MainMenu.Instance.Emote.isActiveAndEnabled)
                    OnSelectEmote();

                if (MainMenu.Instance.Pose.isActiveAndEnabled)
                    OnSelectPose();

                if (MainMenu.Instance.Filter.isActiveAndEnabled)
                    OnSelectFilter();
            }

            buttonList?.SetActive(false);
            closeButtonUI.SetActive(false);
            uiDispayToggleUI.SetActive(false);
            authorityUI.SetActive(false);

            photoCameraViewObject.SetActive(false);
            photoCamera.gameObject.SetActive(false);
            handle.SetActive(false);
            vrCloseButtonUI.SetActive(false);
            in_outUIObjects.SetActive(false);

            isMoveUIsVR = false;

            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                if (MainMenu.Instance != null)
                {
                    if (MainMenu.Instance.Emote)
                    {
                        // Clears the world placement that MoveUIsVR applied by setting local
                        // position and rotation back to their default values.
                        MainMenu.Instance.Emote.gameObject.transform.localPosition = default;
                        MainMenu.Instance.Emote.gameObject.transform.localRotation = default;
                    }
                    if (MainMenu.Instance.Pose)
                    {
                        MainMenu.Instance.Pose.gameObject.transform.localPosition = default;
                        MainMenu.Instance.Pose.gameObject.transform.localRotation = default;
                    }
                    if (MainMenu.Instance.Filter)
                    {
                        MainMenu.Instance.Filter.gameObject.transform.localPosition = default;
                        MainMenu.Instance.Filter.gameObject.transform.localRotation = default;
                    }
                }
            }

            isHide = true;
        }

        /// <summary>
        /// Both header methods turn close's object off, so it stays hidden whatever the header
        /// state.
        /// </summary>
        void HideHeaderUIs()
        {
            foreach (var uiObj in headerUIObjects)
            {
                uiObj?.SetActive(false);
            }
            close.gameObject.SetActive(false);
        }

        void ShowHeaderUIs()
        {
            foreach (var uiObj in headerUIObjects)
            {
                uiObj?.SetActive(true);
            }
            close.gameObject.SetActive(false);
        }

        void HideMiddleUIs()
        {
            foreach (var uiObj in middleUIObjects)
            {
                uiObj?.SetActive(false);
            }
        }

        void ShowMiddleUIs()
        {
            foreach (var uiObj in middleUIObjects)
            {
                uiObj?.SetActive(true);
            }
        }

        void HideBottomUIs()
        {
            foreach (var uiObj in bottomUIObjects)
            {
                uiObj?.SetActive(false);
            }
        }

        void ShowBottomUIs()
        {
            foreach (var uiObj in bottomUIObjects)
            {
                uiObj?.SetActive(true);
            }
        }

        /// <summary>
        /// Hides everything through HideCameraUI, which also stops window following, then turns a
        /// reduced set back on. On flat screens the HUD is hidden, and only in CaldatraPhoto do the
        /// button list, UI toggle and shutter return. In world-space layouts those items return
        /// along with the camera visuals, handle and VR close button.
        /// </summary>
        public void EnableFocusMode()
        {
            HideCameraUI();

            // デスクトップの時はフォーカスモードでもUIを表示する
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                MainMenu.Instance.HudArea.SetActive(false);

                var mode = CameraModeManager.CurrentCameraMode;
                switch(mode)
                {
                    case CameraMode.CaldatraPhoto:
                        buttonList?.SetActive(true);
                        uiDispayToggleUI.SetActive(true);
                        shutterUIObject.SetActive(true);
                        break;
                }
            }
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                buttonList?.SetActive(true);
                uiDispayToggleUI.SetActive(true);
                shutterUIObject.SetActive(true);
                vrCloseButtonUI.SetActive(true);
                photoCameraViewObject.SetActive(true);
                photoCamera.gameObject.SetActive(true);
                handle.SetActive(true);
            }

            isFocusMode = true;
        }

        /// <summary>
        /// Rebuilds the UI through ShowCurrentCameraUI, which also clears isHide, then turns the
        /// HUD back on for flat screens.
        /// </summary>
        public void DisableFocusMode()
        {
            ShowCurrentCameraUI();

            // デスクトップの時はフォーカスモードでもUIを表示する
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                MainMenu.Instance.HudArea.SetActive(true);
            }

            isFocusMode = false;
        }

        public void MoveButtonUIs()
        {
        }

        /// <summary>
        /// Puts all three windows at the same point, 0.2 units to this object's right scaled by the
        /// rig scale, and copies its rotation. For example, a rig scale of 2 puts them 0.4 units to
        /// the right. On flat screens it returns without moving anything.
        /// </summary>
        public void MoveUIsVR()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                return;
            }
            MainMenu.Instance.Emote.gameObject.transform.position = transform.position + transform.right * 0.2f * MoveController.Instance.CameraRigScale;
            MainMenu.Instance.Emote.gameObject.transform.rotation = transform.rotation;

            MainMenu.Instance.Pose.gameObject.transform.position = transform.position + transform.right * 0.2f * MoveController.Instance.CameraRigScale;
            MainMenu.Instance.Pose.gameObject.transform.rotation = transform.rotation;

            MainMenu.Instance.Filter.gameObject.transform.position = transform.position + transform.right * 0.2f * MoveController.Instance.CameraRigScale;
            MainMenu.Instance.Filter.gameObject.transform.rotation = transform.rotation;
        }

        /// <summary>
        /// Passed to ExitCameraMode by both close buttons. It stops the pose coroutine, clears the
        /// filter, brings back the MainMenu rows on flat screens, hides this UI and the preview,
        /// lets the shutter clean up and clears the move manager's pose flag.
        /// </summary>
        public void OnExitCameraMode()
        {
            if (MainMenu.Instance != null)
            {
                MainMenu.Instance.Pose.EndCoroutine();
                MainMenu.Instance.Filter.NoneFilterSet();

                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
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
            // The chained as casts give null for any other controller type, and ?. then skips the
            // joystick call.
            var nonVRController = MoveController.Instance as MoveControllerNonVR; 
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                (nonVRController as MoveControllerSmartphone)?.ShowOtherJoyStickUI();
            }
        }

        /// <summary>
        /// OnUISwitch passes IsFocusMode, so this button shows on while focus mode is active.
        /// </summary>
        public void SetUISwitch(bool flag)
        {
            uiSwitch.SwitchButtonEnabled(flag);
        }

        public void SetUINamePlate(bool flag)
        {
            namePlate.SwitchButtonEnabled(flag);
        }

        public void SetButtonEnabled(UiColliderCallbacker button, bool flag)
        {
            button.SwitchButtonEnabled(flag);
        }
        /// <summary>
        /// Shows the value held before the flip, then flips it. After Init the flag is true and the
        /// button is off; the first press turns the button on and sets the flag to false.
        /// </summary>
        void OnNamePlate()
        {
            bool flag = IsCamNamePlate;
            SetUINamePlate(flag);
            IsCamNamePlate = !IsCamNamePlate;
        }

        /// <summary>
        /// Acts only in the Tps view; other view types leave name plates as they are. Each config
        /// switch independently allows changing the player's own plate or the other avatars'
        /// plates.
        /// </summary>
        public void UpdateCameraNamePlateEnable(CameraViewType viewType)
        {
            if (viewType == CameraViewType.Tps)
            {
                if(AppConfig.Instance.showPlayerNamePlate && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                {
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(IsCamNamePlate, true);
                }
                if (AppConfig.Instance.showOtherNamePlate)
                {
                    SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(IsCamNamePlate);
                }
            }
        }

        /// <summary>
        /// The button stays usable when at least one of the two name-plate settings is on, and is
        /// disabled only when both are off.
        /// </summary>
        public void CameraNamePlateButtonSet()
        {
            if(!AppConfig.Instance.showPlayerNamePlate && !AppConfig.Instance.showOtherNamePlate)
            {
                DisableNamePlateButton();
            }
            else
            {
                EnableNamePlateButton();
            }
        }
        public void EnableNamePlateButton()
        {
            namePlateButton.interactable = true;
        }

        public void DisableNamePlateButton()
        {
            namePlateButton.interactable = false;
        }

        /// <summary>
        /// Toggles focus mode and updates the switch button's look. In world-space layouts in
        /// CaldatraPhoto both checks hold. Each Enable or Disable call rebuilds the visible set
        /// from scratch, so the end state matches a single call.
        /// </summary>
        void OnUISwitch()
        {
            if (IsFocusMode)
            {
                if (CameraModeManager.CurrentCameraMode == CameraMode.CaldatraPhoto) 
                {
                    DisableFocusMode();
                }
                // デスクトップの時はフォーカスモードでもUIを表示する
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                {
                    DisableFocusMode();
                }
            }
            else
            {
                if (CameraModeManager.CurrentCameraMode == CameraMode.CaldatraPhoto)
                {
                    EnableFocusMode();
                }
                // デスクトップの時はフォーカスモードでもUIを表示する
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                {
                    EnableFocusMode();
                }
                PhotoPreview.HidePreview(false); // プレビューは非表示にする
            }

            SetUISwitch(IsFocusMode);
        }

        void OnFreeCam()
        {

        }

        void OnFixedCam(int index)
        {

        }

        /// <summary>
        /// Does nothing unless the object has both a RectTransform and a Canvas. With the default
        /// parameter every vector is zero, including both scales, so callers pass explicit values
        /// as Init does.
        /// </summary>
        public static void SetWorldSpaceMenu(GameObject menuObj, Camera cam, MenuWorldSpaceParam param = default(MenuWorldSpaceParam))
        {
            if (menuObj)
            {
                RectTransform rectTransform = menuObj.GetComponent<RectTransform>();
                Canvas canvas = menuObj.GetComponent<Canvas>();
                if (rectTransform && canvas)
                {
                    canvas.renderMode = RenderMode.WorldSpace;
                    canvas.worldCamera = cam;
                    rectTransform.localPosition = param.menu_position;
                    rectTransform.localScale = param.menu_scale;
                    rectTransform.sizeDelta = param.menu_sizeDelta;
                    // GetChild(0) needs at least one child; the cast and the check cover a first
                    // child that is not a RectTransform.
                    RectTransform child = rectTransform.GetChild(0) as RectTransform;
                    if (child)
                    {
                        child.localPosition = param.position;
                        child.sizeDelta = param.menu_sizeDelta;
                        // Sets the world rotation, unlike the local position and scale on the
                        // lines around it.
                        child.rotation = Quaternion.Euler(param.rotation);
                        child.localScale = param.scale;
                        child.anchorMax = new Vector2(0.5f, 0.5f);
                        child.anchorMin = new Vector2(0.5f, 0.5f);
                        child.pivot = new Vector2(0.5f, 0.5f);
                    }
                }
            }
            else
            {
                Debug.Log("World space mode failure. Not found menu object or camera. ");
            }
        }

        /// <summary>
        /// Adds 180 degrees of yaw to both the camera and its view object, so two presses turn them
        /// a full 360 and restore the original facing.
        /// </summary>
        void OnInOut()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.VR || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                // in out で写真の方向を逆に
                var angles = photoCamera.gameObject.transform.localEulerAngles;
                angles.y += 180f;
                photoCamera.gameObject.transform.localEulerAngles = angles;

                angles = photoCameraViewObject.transform.localEulerAngles;
                angles.y += 180f;
                photoCameraViewObject.transform.localEulerAngles = angles;
            }
        }

        /// <summary>
        /// Narrows the field of view by 0.5 degrees per call. From 60 it goes to 59.5. At 30.5 the
        /// next value would be 30, which is not above MINFOVCAMERA, so it stays at 30.5.
        /// </summary>
        public void ZoomIn()
        {
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                return;
            }
            if(MINFOVCAMERA < (photoCamera.fieldOfView - ZOOMSPPED))
            {
                photoCamera.fieldOfView -= ZOOMSPPED;
            }
        }

        /// <summary>
        /// Widens by 0.5 degrees per call. At 119.5 the next value would be 120, which is not below
        /// MAXFOVCAMERA, so the value stays at 119.5.
        /// </summary>
        public void ZoomOut()
        {
            if(SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VR && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                return;
            }
            if((photoCamera.fieldOfView + ZOOMSPPED) < MAXFOVCAMERA)
            {
                photoCamera.fieldOfView += ZOOMSPPED;
            }
        }
    }
}
