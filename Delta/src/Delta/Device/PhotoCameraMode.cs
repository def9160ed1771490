/*
 * Photo (selfie) camera mode with two cameras: an in-camera, a TPS camera orbiting the avatar and
 * driven by mouse drag, and an out-camera, an FPS camera looking out from the avatar.
 * ChangeViewType switches between them at once, setting the selfie flag here and on
 * CameraModeManager, binding targets and showing only the chosen camera. Each frame,
 * CameraModeUpdate applies zoom from button flags or the controller's zoom value and refreshes the
 * name-plate UI; it feeds drag input only to the in-camera. GetCameraForward is reversed while the
 * selfie flag is set.
 */
using UnityEngine;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;

namespace Delta.Device
{
    //フォトモード（自撮り）用のカメラモード
    public class PhotoCameraMode : CameraModeBase
    {
        public TPSCamera photoInCam; 
        public FPSCamera photoOutCam;

        // 現在のモード
        public override CameraMode Mode { get { return CameraMode.Photo; } }

        // 初期化
        public override void Initialize(object obj = null)
        {
            // Only fields are set; no camera is bound or activated until ResetCameraMode or
            // ChangeViewType runs. isSelfieCam stays true, reversing GetCameraForward, until
            // ChangeViewType recomputes it.
            isSelfieCam = true;
            viewType = CameraViewType.OutCamera;
        }

        // カメラモードが変わった時の処理
        public override void OnChangeCameraMode()
        {
            // Only with the in-camera does this clear its follow target, reposition the avatar
            // camera and reset its horizontal input; with the out-camera, it does nothing.
            if (viewType != CameraViewType.InCamera) return;

            // TPSカメラに設定されてるfollowターゲットをリセットする
            photoInCam.SetFollowTarget(null);
            photoInCam.SetPrevPos();

            // カメラ位置補間用カメラの初期化
            Camera cam = CameraModeManager.Instance.AvatarCamera;
            // The avatar camera starts at the in-camera's local position, aimed at the TPS look-at
            // point.
            cam.transform.localPosition = photoInCam.transform.localPosition;
            cam.transform.LookAt(CameraModeManager.Instance.TPSLookAtTrans);

            // Photoモードの左右反転をリセット
            photoInCam.ResetInputValueX();
        }

        // カメラモードのアップデート処理
        public override void CameraModeUpdate(bool onGui)
        {
            // Zoom runs in both views, before the view check below.
            ZoomUpdate();

            // カメラUIのネームプレート表示を更新
            if (SingletonMonoBehaviour<CameraUIManager>.Instance != null)
            {
                SingletonMonoBehaviour<CameraUIManager>.Instance.UpdateCameraNamePlateEnable(viewType);
                SingletonMonoBehaviour<CameraUIManager>.Instance.CameraNamePlateButtonSet(viewType);
            }

            // The out-camera gets no drag input.
            if (viewType != CameraViewType.InCamera) return;

            MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
            if (controller == null) return;

            //Inカメラの際は左右反転が起きる
            if (Input.GetMouseButtonDown(0) && onGui == false)
            {
                MoveController moveController = SingletonMonoBehaviour<MoveController>.Instance;
                // Inversion is reapplied from ReverseCam on each fresh click outside the GUI, as
                // in NormalCameraMode.
                photoInCam.InvertXAxisInput(moveController.ReverseCam.x < 0);
                photoInCam.InvertYAxisInput(moveController.ReverseCam.y > 0);
            }

            // マウス感度はmouseSpeedから値を取ってきて調整
            float speed = MoveManager.Instance.mouseSpeed / CurrentCamera.ZoomLevel;
            Vector2 value = controller.DragInput * speed;
            photoInCam.UpdateInputValue(value);
        }

        // ズーム操作
        private void ZoomUpdate()
        {
            // Requires a MoveControllerNonVR controller and a set CurrentCamera, since neither is
            // checked here.
            MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
            CameraBase cam = CurrentCamera;

            // zoomIn takes precedence over zoomOut, and both take precedence over the controller's
            // zoom value; a value of 0 means no zoom.
            if (zoomIn)
            {
                cam.ZoomIn();
            }
            else if (zoomOut)
            {
                cam.ZoomOut();
            }
            else if (controller.CameraZoomValue != 0.0f)
            {
                cam.Zoom(controller.CameraZoomValue);
            }

            // Both flags are consumed every frame, so one request gives one zoom step.
            zoomIn = false;
            zoomOut = false;
        }

        // カメラモードをリセットする処理
        public override void ResetCameraMode()
        {
            // Jumping is disabled for the whole photo mode; NormalCameraMode's reset turns it back
            // on.
            SingletonMonoBehaviour<MoveManager>.Instance.IsJumpable = false;

            if(photoInCam != null)
            {
                photoInCam.SetLookAt(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans);
                photoInCam.SetFollowTarget(SingletonMonoBehaviour<CameraModeManager>.Instance.TPSFollowTrans);
                photoInCam.SetInputAxisName("", "");
            }

            if(photoOutCam != null)
            {
                Transform lookAt =SingletonMonoBehaviour<CameraModeManager>.Instance.FPSLookAtTrans;
                photoOutCam.SetLookAt(lookAt);
                photoOutCam.SetFollowTarget(SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans);
            }

            // The view and base reset run after both cameras are rebound.
            SetCurrentViewType();

            base.ResetCameraMode();
        }

        // カメラをけんきょ移動
        public override void ForceCameraLookAt()
        {
            // The binding is dropped and the transform is turned toward the look-at position once,
            // so the camera stops tracking it.
            CurrentCamera.SetLookAt(null);
            CurrentCamera.transform.LookAt(CurrentLookAtTransform.position);
        }

        // 入力の操作を設定
        public override void SetControllType()
        {
            MoveControllerNonVR controller = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerNonVR;
            switch (viewType)
            {
                case CameraViewType.InCamera:
                    // The in-camera uses TPS-style controls and the out-camera FPS-style controls.
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
                    break;
                case CameraViewType.OutCamera:
                    controller?.ChangeControllType(MoveControllerNonVR.ControllType.Fps);
                    break;
                default:
                    break;
            }
        }

        // カメラの前方向を所得
        public override Vector3 GetCameraForward()
        {
            // Example: a base forward of (0, 0, 1) becomes (0, 0, -1) while isSelfieCam is true.
            return base.GetCameraForward() * (isSelfieCam ? -1 : 1);
        }

        // カメラの視点を変える
        public override void ChangeViewType(CameraViewType viewType)
        {
            // Only the two photo views are accepted, so the default label below is reached only
            // with OutCamera.
            if (viewType != CameraViewType.InCamera && viewType != CameraViewType.OutCamera) return;

            isSelfieCam = viewType == CameraViewType.InCamera;

            // Updates the manager's flag, which also shifts its previous value into
            // IsPrevSelfieCam.
            SingletonMonoBehaviour<CameraModeManager>.Instance.IsNowSelfieCam = isSelfieCam;

            this.viewType = viewType;
            SetControllType();
            switch (viewType)
            {
                case CameraViewType.InCamera:
                    CurrentLookAtTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans;
                    CurrentFollowTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.TPSFollowTrans;
                    CurrentCamera = photoInCam;
                    // 念のためInputAxisは空に
                    photoInCam.SetInputAxisName("", "");
                    break;
                case CameraViewType.OutCamera:
                default:
                    CurrentLookAtTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSLookAtTrans;
                    CurrentFollowTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans;
                    CurrentCamera = photoOutCam;
                    break;
            }

            // The swap happens in the same call, without the one-frame delay that NormalCameraMode
            // uses.
            if (photoInCam.gameObject.activeSelf && CurrentCamera.gameObject != photoInCam.gameObject)
                photoInCam.gameObject.SetActive(false);

            if (photoOutCam.gameObject.activeSelf && CurrentCamera.gameObject != photoOutCam.gameObject)
                photoOutCam.gameObject.SetActive(false);

            // Targets are bound after the camera is chosen; then the camera is enabled and its
            // state refreshed.
            CurrentCamera.SetLookAt(CurrentLookAtTransform);
            CurrentCamera.SetFollowTarget(CurrentFollowTransform);

            CurrentCamera.gameObject.SetActive(true);
            CurrentCamera.UpdateCameraState();
        }

        // 全カメラの登録を解除する処理
        protected override void DisableAllCamera()
        {
            // Bindings are cleared before both objects are deactivated.
            photoInCam.SetLookAt(null);
            photoInCam.SetFollowTarget(null);
            photoOutCam.SetLookAt(null);
            photoOutCam.SetFollowTarget(null);

            photoInCam.gameObject.SetActive(false);
            photoOutCam.gameObject.SetActive(false);
        }
    }
}
