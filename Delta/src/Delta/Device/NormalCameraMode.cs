/*
 * First- and third-person camera mode that owns one FPS camera and two TPS cameras, using tpsCam2
 * while MoveManager.IsSetParent is true and tpsCam1 otherwise. ChangeViewType records the view,
 * sets the controller type and picks CurrentCamera with its targets; a coroutine then shows only
 * that camera one frame later. Each frame, CameraModeUpdate turns zoom input into view switches or
 * TPS distance changes, feeds mouse drag to the active TPS camera, and hides the avatar when the
 * camera is horizontally close to the look-at point. ResetCameraMode rebinds all three cameras to
 * the manager's follow and look-at transforms and restores the default TPS distance.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Network.RealTime;
using Delta.Avatar;
using Delta.VtClient;

namespace Delta.Device
{
    // 通常のカメラモード
    public class NormalCameraMode : CameraModeBase
    {
        /// <summary>
        /// ResetCameraMode and ResetInputValue check these for null, but DelaySetCamera,
        /// DisableAllCamera and ForceCameraLookAt require all three to be assigned.
        /// </summary>
        [SerializeField]
        protected FPSCamera fpsCam;
        [SerializeField]
        protected TPSCamera tpsCam1;
        [SerializeField]
        protected TPSCamera tpsCam2;

        // アバターを見えなくする距離
        private const float AVATAR_HIDDEN_DISTANCE = 0.3f;

        // カメラからキャラまでの距離の最小値
        private const float CAMERA_DISTANCE_MIN = 1.0f;
        // カメラからキャラまでの距離の最大値
        private const float CAMERA_DISTANCE_MAX = 8.0f;
        // カメラからキャラまでの距離のデフォルト値
        private const float CAMERA_DISTANCE_DEF = 2.5f;

        // 現在のモード
        public override CameraMode Mode { get { return CameraMode.Normal; } }

        /// <summary>
        /// Binding and input reset happen at startup, so the cameras already have targets when the
        /// manager first enters this mode.
        /// </summary>
        public override void Initialize(object obj = null)
        {
            ResetCameraMode();
            ResetInputValue();
        }

        // カメラモード変わった時の処理
        public override void OnChangeCameraMode()
        {
            // Chosen the same way as in CameraModeUpdate and TPSYawCamera.
            TPSCamera current;
            if (!SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent)
            {
                current = tpsCam1;
            }
            else
            {
                current = tpsCam2;
            }

            //戻り時にPixivカメラになっていたら位置を作る
            if(AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                // In TPS view, CaldatraTrans takes the current camera's transform. Otherwise, the
                // chosen TPS camera is first fed this frame's drag input and its transform is
                // used, so a TPS position is available even while viewing in FPS.
                if(viewType == CameraViewType.Tps)
                {
                    CameraModeManager.Instance.CaldatraTrans = CurrentCamera.transform;
                }
                else
                {
                    MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
                    // Drag is scaled by mouse speed divided by the current camera's zoom level;
                    // for example, speed 2 at zoom 2 gives a factor of 1.
                    float speed = MoveManager.Instance.mouseSpeed / CurrentCamera.ZoomLevel;
                    Vector2 value = controller != null ? controller.DragInput * speed : Vector2.zero;
                    
                    current.UpdateInputValue(value);
                    CameraModeManager.Instance.CaldatraTrans = current.transform;
                }
            }

            // The rest runs only in TPS view. Both TPS cameras lose their follow target and have
            // SetPrevPos called, whichever one is active.
            if (viewType != CameraViewType.Tps)
                return;

            // TPS以外の視点から遷移した時は、TPSカメラに設定されてるfollowターゲットをリセットする
            tpsCam1.SetFollowTarget(null);
            tpsCam1.SetPrevPos();

            tpsCam2.SetFollowTarget(null);
            tpsCam2.SetPrevPos();

            // カメラ位置補間用カメラの初期化
            Camera cam = CameraModeManager.Instance.AvatarCamera;
            // The avatar camera is placed at the chosen TPS camera's local position and aimed at
            // the TPS look-at point.
            cam.transform.localPosition = current.transform.localPosition;
            cam.transform.LookAt(CameraModeManager.Instance.TPSLookAtTrans);
        }

        // カメラモードのアップデート処理
        public override void CameraModeUpdate(bool onGui)
        {
            // Only the non-VR controller drives this mode; with any other controller, the whole
            // frame is skipped.
            MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
            if (controller == null) return;

            TPSCamera current;
            if (!SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent)
            {
                current = tpsCam1;
            }
            else
            {
                current = tpsCam2;
            }

            switch (viewType)
            {
                case CameraViewType.Fps:
                    {
                        if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                        {
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(false, true);
                        }

                        // Negative ZoomInput leaves FPS for TPS at the default distance of 2.5.
                        // Any other input returns here, so in FPS no drag or avatar-visibility
                        // update happens.
                        if (controller.ZoomInput < 0)
                        {
                            ChangeViewType(CameraViewType.Tps);
                            
                            // TPSに視点切替直後はCameraDistanceのデフォルト値でカメラ距離を設定
                            current.radius = CAMERA_DISTANCE_DEF;

                            //UI変更
                            MenuSingleton<HUDBottom>.Instance?.SwitchButtonEnabled(HUDBottom.FooterType.ViewPoint, false);

                            // 視点タイプ情報を更新
                            AppConfig.Instance?.SetCameraViewType((int)CameraViewType.Tps);
                        }
                        else
                        {
                            return;
                        }
                    }
                    break;
                case CameraViewType.Tps:
                    {
                        // The own name plate is shown in TPS only when the config enables it.
                        if (AppConfig.Instance.showPlayerNamePlate && SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
                        {
                            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.SetNamePlateActive(true, true);
                        }

                        // Positive ZoomInput moves the camera in and negative moves it out, in
                        // steps scaled by a coefficient that grows with distance.
                        if (controller.ZoomInput != 0)
                        {
                            float cameraMax = CAMERA_DISTANCE_MAX - 1.0f;
                            // The coefficient follows a quarter sine wave from 1 at distance 1 to
                            // 4 at distance 8. At the default 2.5, the angle is 1.5 / 7 × 90 ≈
                            // 19.3°, sin ≈ 0.33, so the coefficient is about 1.99.
                            float coefficient = Mathf.Sin((current.radius - CAMERA_DISTANCE_MIN) / cameraMax * 90.0f * Mathf.Deg2Rad) * 3.0f + 1.0f;

                            float radius = current.radius;
                            // Example: at 2.5 with ZoomInput 1, the radius becomes about 0.51 and
                            // triggers the switch to FPS; with ZoomInput -1, it becomes about 4.49
                            // and is stored.
                            radius -= controller.ZoomInput * coefficient;

                            // 戻りすぎた時
                            if (radius > CAMERA_DISTANCE_MAX)
                                radius = CAMERA_DISTANCE_MAX;

                            // At or below the minimum of 1, the stored radius is left unchanged
                            // and the view becomes FPS instead, with the controller switched
                            // before the view change.
                            if (radius <= CAMERA_DISTANCE_MIN)
                            {
                                controller.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                                ChangeViewType(CameraViewType.Fps);

                                //UI変更
                                MenuSingleton<HUDBottom>.Instance?.SwitchButtonEnabled(HUDBottom.FooterType.ViewPoint, true);

                                // 視点タイプ情報を更新
                                AppConfig.Instance?.SetCameraViewType((int)CameraViewType.Fps);
                            }
                            else
                            {
                                current.radius = radius;
                            }
                        }
                    }
                    break;
                default:
                    // Views other than FPS and TPS get no per-frame handling.
                    return;
            }

            // 自撮りモード解除時にのマウスボタン0のGetButtonUpだと、Mouse0のアップ情報がとられ
            // その後のカメラ回転処理でdragInputが検出されているため、GetButtonDownで代用
            if (Input.GetMouseButtonDown(0) && onGui == false)
            {
                MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
                // Inversion is reapplied from the controller's ReverseCam on each fresh click
                // outside the GUI: negative x inverts horizontal input and positive y inverts
                // vertical input.
                current.InvertXAxisInput(moveController.ReverseCam.x < 0);
                current.InvertYAxisInput(moveController.ReverseCam.y > 0);
            }

            // マウス感度はmouseSpeedから値を取ってきて調整
            float speed = MoveManager.Instance.mouseSpeed / CurrentCamera.ZoomLevel;
            Vector2 value = controller.DragInput * speed;
            // Only the TPS camera chosen above receives drag here; the FPS camera gets none.
            current.UpdateInputValue(value);

            // カメラとTPSの位置が近すぎるかどうか
            Vector2 camPos = new Vector2(SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera.transform.position.x, SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera.transform.position.z);
            Vector2 lookPos = new Vector2(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans.position.x, SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans.position.z);
            // Height is ignored. For example, a camera at (0.2, y, 0.1) with the look-at point at
            // the origin is about 0.22 away, which is under 0.3, so the avatar is hidden.
            SingletonMonoBehaviour<MoveManager>.Instance.AvatarShowUpdate((camPos - lookPos).magnitude > AVATAR_HIDDEN_DISTANCE);
        }

        // 入力された値をリセット
        public override void ResetInputValue()
        {
            // Either TPS camera may be missing.
            if(tpsCam1 != null) tpsCam1.ResetInputValue();
            if(tpsCam2 != null) tpsCam2.ResetInputValue();
        }

        // カメラモードをリセットする処理
        public override void ResetCameraMode()
        {
            // Jumping and left-hand gimmick selection are turned back on; PhotoCameraMode's reset
            // turns jumping off.
            SingletonMonoBehaviour<MoveManager>.Instance.IsJumpable = true;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = true;
                        
            if (fpsCam != null)
            {
                Transform lookAt = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSLookAtTrans;
                fpsCam.LookAt(lookAt);
                fpsCam.SetLookAt(lookAt);
                fpsCam.SetFollowTarget(SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans);
            }

            if(tpsCam1 != null)
            {
                tpsCam1.SetLookAt(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans);
                tpsCam1.SetFollowTarget(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSFollowTrans);
                // Both axis names are set empty, and this class feeds rotation itself through
                // UpdateInputValue and AddInputValueX.
                tpsCam1.SetInputAxisName("", "");
                tpsCam1.radius = CAMERA_DISTANCE_DEF;   
            }

            if(tpsCam2 != null)
            {
            	tpsCam2.SetLookAt(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans);
            	tpsCam2.SetFollowTarget(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSFollowTrans);
            	tpsCam2.SetInputAxisName("", "");
            	tpsCam2.radius = CAMERA_DISTANCE_DEF;
            }

            // The base SetCurrentViewType and ResetCameraMode run only after every camera has been
            // rebound.
            SetCurrentViewType();

            base.ResetCameraMode();
        }

        // カメラをけんきょ移動
        public override void ForceCameraLookAt()
        {
            Transform lookAt = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSLookAtTrans;
            // The look-at binding is cleared first, so the FPS camera is turned toward the target
            // once and then no longer tracks it.
            fpsCam.SetLookAt(null);
            fpsCam.LookAt(lookAt);
        }

        // 入力の操作を設定
        public override void SetControllType()
        {
            MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
            // Views other than FPS and TPS leave the controller type unchanged, and a controller
            // that is not MoveControllerNonVR is ignored.
            switch (viewType)
            {
                case CameraViewType.Fps:
                    {
                        controller?.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                    }
                    break;
                case CameraViewType.Tps:
                    {
                        controller?.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
                    }
                    break;
                default:
                    break;
            }
        }

        // カメラの視点を変える
        public override void ChangeViewType(CameraViewType viewType)
        {
            // Other view types are ignored, leaving the current view and camera as they were.
            if (viewType != CameraViewType.Fps && viewType != CameraViewType.Tps) return;

            //通常カメラ系を操作した
            SingletonMonoBehaviour<CameraModeManager>.Instance.IsNowSelfieCam = false;

            this.viewType = viewType;

            SetControllType();
            switch (viewType)
            {
                case CameraViewType.Fps:
                    CurrentLookAtTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSLookAtTrans;
                    CurrentFollowTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans;
                    CurrentCamera = fpsCam;
                    break;
                case CameraViewType.Tps:
                    // Remembering the previous camera lets a move between tpsCam1 and tpsCam2, for
                    // example after IsSetParent changes while in TPS, copy the outgoing camera's
                    // state into the incoming one.
                    CameraBase prevTPSCam = CurrentCamera;
                    if (!SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent)
                    {
                        CurrentCamera = tpsCam1;
                    }
                    else
                    {
                        CurrentCamera = tpsCam2;
                    }
                    if(prevTPSCam == tpsCam2 && CurrentCamera == tpsCam1)
                    {
                        tpsCam1.CopyFrom(tpsCam2);
                    }
                    else if (prevTPSCam == tpsCam1 && CurrentCamera == tpsCam2)
                    {
                        tpsCam2.CopyFrom(tpsCam1);
                    }

                    CurrentLookAtTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans;
                    CurrentFollowTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.TPSFollowTrans;
                    break;
            }

            // The camera objects are swapped a frame later, after this call has already changed
            // CurrentCamera and the controller type.
            StartCoroutine(DelaySetCamera());
        }

        // 1fret視点カメラ変更遅延処理
        private IEnumerator DelaySetCamera()
        {
            // After one frame, any other active camera is turned off, then CurrentCamera is
            // enabled and its state refreshed.
            yield return null;

            if (fpsCam.gameObject.activeSelf && CurrentCamera.gameObject != fpsCam.gameObject)
                fpsCam.gameObject.SetActive(false);

            if (tpsCam1.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam1.gameObject)
                tpsCam1.gameObject.SetActive(false);

            if (tpsCam2.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam2.gameObject)
                tpsCam2.gameObject.SetActive(false);

            CurrentCamera.gameObject.SetActive(true);
            CurrentCamera.UpdateCameraState();
        }

        // 全カメラの登録を解除する処理
        protected override void DisableAllCamera()
        {
            // Targets are cleared before the objects are deactivated.
            fpsCam.SetFollowTarget(null);
            fpsCam.SetLookAt(null);
            tpsCam1.SetFollowTarget(null);
            tpsCam1.SetLookAt(null);
            tpsCam2.SetFollowTarget(null);
            tpsCam2.SetLookAt(null);

            fpsCam.gameObject.SetActive(false);
            tpsCam1.gameObject.SetActive(false);
            tpsCam2.gameObject.SetActive(false);
        }

        public void TPSYawCamera(float add)
        {
            // Same choice of TPS camera as in CameraModeUpdate.
            TPSCamera current;
            if (!SingletonMonoBehaviour<MoveManager>.Instance.IsSetParent)
            {
                current = tpsCam1;
            }
            else
            {
                current = tpsCam2;
            }

            // Adds to the horizontal input of the TPS camera for the current parenting state, even
            // while the view is FPS.
            current?.AddInputValueX(add);
        }
    }
}
