/*
 * Switches the active camera mode among a fixed array of CameraModeBase components indexed by the
 * CameraMode enum. It also exposes the avatar camera, its CinemachineBrain and the follow and
 * look-at transforms that the modes bind their cameras to. Initialize prepares every slot and
 * enters Normal. ChangeCameraMode activates the new mode, notifies and replaces
 * CurrentCameraModeInstance, and then either finishes at once or, through SetupCamera, turns the
 * brain back on one frame later and deactivates the previous mode. isCameraChanging stays true
 * across each switch and view change, and the static CurrentCameraMode outlives any single
 * instance, so Awake resets it to None.
 */
using Cinemachine;
using Delta.Avatar;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using System;
using System.Collections;
using UnityEngine;

namespace Delta.Device
{
    /// <summary>
    /// カメラのモードの管理を行うクラス
    /// </summary>
    public class CameraModeManager : SingletonMonoBehaviour<CameraModeManager>
    {
        /// <summary>
        /// Slots are indexed by the integer value of CameraMode and sized to CameraMode.Max. A slot
        /// may be left null, and the code checks for that before using one. Initialize treats the
        /// last slot, index Max - 1, specially.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(CameraMode))]
        private CameraModeBase[] cameraModes = new CameraModeBase[(int)CameraMode.Max];

        /// <summary>
        /// 現在のカメラのモード
        /// </summary>
        public CameraModeBase CurrentCameraModeInstance { get; private set; }

        /// <summary>
        /// Static accessor that returns null instead of touching Instance when no manager exists.
        /// </summary>
        public static CameraModeBase GetCurrentCameraModeInstance()
        {
            if (!HasInstance) return null;

            return Instance.CurrentCameraModeInstance;
        }

        /// <summary>
        /// 現在のカメラのモード
        /// </summary>
        public static CameraMode CurrentCameraMode { get; private set; } = CameraMode.None;

        /// <summary>
        /// These transforms are read by the modes' ResetCameraMode, ChangeViewType and
        /// OnChangeCameraMode to bind their virtual cameras and place the avatar camera.
        /// </summary>
        public Transform FPSFollowTrans { get; set; }
        public Transform TPSFollowTrans { get; set; }

        public Transform FPSLookAtTrans { get; set; }
        public Transform TPSLookAtTrans { get; set; }
        /// <summary>
        /// Written by NormalCameraMode.OnChangeCameraMode under the Pike project; nothing in this
        /// class reads it.
        /// </summary>
        public Transform CaldatraTrans { get; set; }

        public CinemachineBrain CamBrain { get; set; }

        /// <summary>
        /// 前のフレームで自撮りモードかどうか
        /// </summary>
        public bool IsPrevSelfieCam { get; private set; } = false;

        /// <summary>
        /// 現在のフレームで自撮りモードかどうか
        /// </summary>
        public bool IsNowSelfieCam
        {
            get { return isNowSelfieCam; }
            // Every assignment, even of the same value, shifts the old value into IsPrevSelfieCam.
            // For example, with Now true, setting false gives Prev true and Now false, and setting
            // false again gives Prev false.
            set
            {
                IsPrevSelfieCam = this.isNowSelfieCam;
                this.isNowSelfieCam = value;
            }
        }
        private bool isNowSelfieCam = false;

        /// <summary>
        /// カメラモードを変更中
        /// </summary>
        public bool isCameraChanging { get; private set; }

        /// <summary>
        /// アバター目線のカメラ
        /// </summary>
        public Camera AvatarCamera
        {
            get => avatarCamera;
            // The brain is cached from the same GameObject. The value is dereferenced directly, so
            // it must not be null.
            set
            {
                avatarCamera = value;
                CamBrain = avatarCamera.GetComponent<CinemachineBrain>();
            }
        }

        private Camera avatarCamera;

        protected override void Awake()
        {
            base.Awake();

            // The static mode survives the previous manager, so it is cleared here; otherwise the
            // first ChangeCameraMode(Normal) from Initialize could be skipped as a repeat.
            CurrentCameraMode = CameraMode.None;
        }

        public void Initialize()
        {
            // シングルプレイ用特殊カメラモードの初期化
            if (cameraModes.Length > (int)CameraMode.Max - 1)
            {
                // The last slot is moved under the DeviceTypeManager object and placed at the
                // world origin before any mode is initialized.
                CameraModeBase specialSingleCamera = cameraModes[(int)CameraMode.Max - 1];
                if (SingletonMonoBehaviour<DeviceTypeManager>.HasInstance && specialSingleCamera != null)
                {
                    specialSingleCamera.transform.SetParent(SingletonMonoBehaviour<DeviceTypeManager>.Instance.transform);
                    specialSingleCamera.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
                }
            }

            foreach (CameraModeBase mode in cameraModes)
            {
            	// Each non-null mode is initialized, active or not, before the first switch.
            	mode?.Initialize();
            }

            // After Awake's reset to None, this first switch is not skipped by the same-mode
            // check.
            ChangeCameraMode(CameraMode.Normal);

            // VRモードではない && [UI出力]設定がVRモード
            if((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceTypeManager.Device.Pc && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                // On devices ranked at or above Pc with ui3D off, the freshly entered Normal mode
                // is put into first-person view.
                ChangeCameraViewType(CameraViewType.Fps);
            }
        }

        /// <summary>
        /// カメラモード変更
        /// </summary>
        public void ChangeCameraMode(CameraMode mode)
        {
            // 既に同じカメラモードだった場合はスキップ
            if (CurrentCameraMode == mode) return;

            // カメラOFF
            if (CamBrain)
                CamBrain.enabled = false;

            // The flag stays true until either the synchronous branch below or SetupCamera
            // finishes.
            isCameraChanging = true;

            // Captured before CurrentCameraMode is overwritten; it picks the slot that SetupCamera
            // later deactivates.
            int prevCameraMode = (int)CameraModeManager.CurrentCameraMode;

            CurrentCameraMode = mode;
            CameraModeBase nextCamera = cameraModes[(int)mode];

            if (nextCamera)
            {
                nextCamera.gameObject.SetActive(true);
                nextCamera.SetControllType();

                // CurrentCameraModeInstance has not been reassigned yet, so this notifies the
                // instance of the mode being left. It runs only when the new slot is non-null.
                CurrentCameraModeInstance?.OnChangeCameraMode();
            }
            else
            {
                // An empty slot clears the selfie flag, which also shifts its old value into
                // IsPrevSelfieCam.
                IsNowSelfieCam = false;
            }

            if (IW_Bridge.HasInstance && IW_Bridge.Instance.BridgeGimmick != null)
            {
                // World actions on the bridge gimmick are off while either photo mode is current
                // and on for any other mode.
                if (CurrentCameraMode == CameraMode.Photo || CurrentCameraMode == CameraMode.CaldatraPhoto) IW_Bridge.Instance.BridgeGimmick.IsSetWorldAction = false;
                else IW_Bridge.Instance.BridgeGimmick.IsSetWorldAction = true;
            }

            // When the previous mode's index is 8, the switch completes in this frame. Every other
            // populated slot is deactivated, the brain is re-enabled and the new instance is reset
            // before the flag is cleared, with no one-frame wait.
            if (prevCameraMode == 8)
            {
                for (int cameraModeNum = 0; cameraModeNum < (int)CameraMode.Max; ++cameraModeNum)
                {
                    if (cameraModeNum == (int)mode) continue;
                    // Skips enum indexes beyond a shorter serialized array.
                    if (cameraModeNum >= cameraModes.Length) continue;
                    if (cameraModes[cameraModeNum] == null) continue;

                    cameraModes[cameraModeNum].gameObject.SetActive(false);
                }

                if (CamBrain)
                    CamBrain.enabled = true;

                CurrentCameraModeInstance = cameraModes[(int)mode];
                CurrentCameraModeInstance?.ResetCameraMode();
                CurrentCameraModeInstance?.ResetInputValue();

                isCameraChanging = false;

                return;
            }

            // Under the Pike project, entering CaldatraPhoto first positions that mode through its
            // CaldatraPhotoCameraMode component, if it has one.
            if(AppConfig.projectId == AppConfig.ProjectId.Pike && nextCamera && nextCamera.Mode == CameraMode.CaldatraPhoto)
            {
                nextCamera.GetComponent<CaldatraPhotoCameraMode>()?.SetCaldatraTransPos();
            }

            CurrentCameraModeInstance = cameraModes[(int)mode];
            // The previous mode's object stays active until SetupCamera's next frame, so old and
            // new modes overlap for one frame with the brain back on.
            StartCoroutine(SetupCamera(prevCameraMode));
        }
        public void ChangeToNormalCameraMode(bool force=false)
        {
            // Clearing the mode defeats the same-mode check, so Normal is reactivated and reset
            // even when it is already current.
            if (force == true) CurrentCameraMode = CameraMode.None;
            ChangeCameraMode(CameraMode.Normal);
        }

        /// <summary>
        /// カメラ視点変更
        /// </summary>
        public void ChangeCameraViewType(CameraViewType viewType)
        {
            // The flag is raised before the view change and lowered by the coroutine only after
            // the brain's blend ends.
            isCameraChanging = true;
            CurrentCameraModeInstance?.ChangeViewType(viewType);
            StartCoroutine(DelayDisableCameraChangingFlag());
        }

        /// <summary>
        /// 視点切替フラグをブレンドが終わるまで切らない
        /// (切ると入力による視点操作が不自然になる)
        /// </summary>
        private IEnumerator DelayDisableCameraChangingFlag()
        {
            // The one-frame wait gives the view change a frame to start a brain blend before
            // IsBlending is polled.
            yield return null;

            if (CamBrain)
            {
                // Polled once per frame; with no brain, the flag clears after the single wait.
                while (CamBrain.IsBlending)
                {
                    yield return null;
                }
            }

            isCameraChanging = false;
        }

        public void UpdateCurrentCameraMode(bool onGui)
        {
            // Delegates per-frame work to the active mode and does nothing before the first
            // switch.
            CurrentCameraModeInstance?.CameraModeUpdate(onGui);
        }

        /// <summary>
        /// カメラ切替処理
        /// </summary>
        private IEnumerator SetupCamera(int prevCameraMode)
        {
            // カメラをONにする
            if (CamBrain)
                CamBrain.enabled = true;

            // The brain runs for one frame before the reset and before the previous mode is turned
            // off.
            yield return null;

            // VRモードではない && [UI出力]設定がVRモード
            if ((int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= (int)DeviceTypeManager.Device.Pc && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                CurrentCameraModeInstance?.ResetCameraMode();
            }

            // 前のカメラをOFF
            cameraModes[prevCameraMode]?.gameObject.SetActive(false);

            isCameraChanging = false;
        }

        /// <summary>
        /// 現在のカメラを1フレーム無効(OFF)にする
        /// </summary>
        public IEnumerator OneFrameDisableCurrentCamera()
        {
            // Callers must run this through StartCoroutine, because calling an iterator method
            // alone runs none of its body. The chain yields null when there is no current mode or
            // camera, and the coroutine then ends at once.
            GameObject camObj = CurrentCameraModeInstance?.CurrentCamera?.gameObject;
            if (camObj == null) yield break;

            // The camera object is off for exactly one frame and then turned back on.
            camObj.SetActive(false);
            yield return null;
            camObj.SetActive(true);
        }

        /// <summary>
        /// カメラモードを抜ける
        /// CurrentCameraModeにNormalを入れたいだけのメソッド
        /// </summary>
        public void ExitCameraMode(System.Action onExit)
        {
            CameraMode prevCameraMode = CurrentCameraMode;
            // Only the two photo modes restore name plates from config and return to Normal; from
            // any other mode, nothing changes here.
            if (prevCameraMode == CameraMode.CaldatraPhoto || prevCameraMode == CameraMode.Photo)
            {
                // カメラモードをNormalにして戻る
                SingletonMonoBehaviour<OtherAvatarManager>.Instance.SetNamePlateActiveAll(AppConfig.Instance.showOtherNamePlate);
                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(AppConfig.Instance.showPlayerNamePlate, true);

                ChangeToNormalCameraMode();
            }

            // The callback is invoked in every case, after any switch has started but before
            // SetupCamera's deferred step runs.
            onExit?.Invoke();
        }

        /// <summary>
        /// [NORMAL]ModeCameraのYawを操作
        /// </summary>
        public void NormalModeTPSCameraYaw(float add)
        {
            // Ignored unless Normal is current.
            if (CameraModeManager.CurrentCameraMode != CameraMode.Normal) return;

            // The cast requires the Normal slot to hold a NormalCameraMode; any other type throws
            // InvalidCastException.
            NormalCameraMode camManager = (NormalCameraMode)cameraModes[(int)CameraModeManager.CurrentCameraMode];
            camManager.TPSYawCamera(add);
        }
    }
}
