/*
 * Drives a free photo camera from mouse input. Each CameraModeUpdate first applies any pending
 * zoom step and keeps the camera inside a sphere around the follow point, then refreshes the
 * camera name plate UI. Only in Tps view with a non-VR move controller does it go on to left-drag
 * rotation and right-drag panning. mousePos carries the pointer position from one frame to the
 * next, and camAngle holds the pitch and yaw built up during a drag. Last, it decides from the
 * horizontal and vertical gap between the avatar camera and the TPS look-at point whether the
 * avatar is drawn.
 */
using UnityEngine;
using Delta.Ui.GameMenu;
using Delta.Cinemachine;
using Delta.Core.Utility;

#nullable enable
namespace Delta.Device
{
    /// <summary>
    /// Photo camera mode for the caldatra view. Left drag rotates the camera, right drag pans it, and
    /// the zoom flags move it along its forward axis. The avatar is hidden when the camera gets too
    /// close to it.
    /// </summary>
    public class CaldatraPhotoCameraMode : CameraModeBase
    {
        public FPSCamera photoCam = default;
        
        [SerializeField, Tooltip("カメラ回転速度")] public float camRotSpeed;
        [SerializeField, Tooltip("カメラ回転制限(度)")] public float limit;
        [SerializeField, Tooltip("カメラ上下左右移動速度")] public float camPosSpeed;
        [SerializeField, Tooltip("カメラ前後移動速度")] public float zoomSpeed;
        /// <summary>
        /// Radius in metres of the sphere around FPSFollowTrans that ZoomUpdate keeps the camera
        /// inside.
        /// </summary>
        [SerializeField, Tooltip("アバターを中心としたカメラ移動範囲(m)")] private int zoomlimit;
        
        private Vector2 mousePos;
        private Vector2 camPos;
        private Vector2 camAngle;
        
        private const float AVATAR_SIDE_HIDDEN_DISTANCE = 0.3f;   //アバターが見えなくなる距離
        private const float AVATAR_TOP_HIDDEN_DISTANCE = 0.6f;    //アバターが見えなくなる上限距離
        
        public override CameraMode Mode => CameraMode.CaldatraPhoto;

        public override void Initialize(object? obj = null)
        {
            // Only fixes the view type to Tps; the argument is not used.
            viewType = CameraViewType.Tps;
        }

        public override void OnChangeCameraMode()
        {
        }

        public override void CameraModeUpdate(bool onGui)
        {
            ZoomUpdate();
            if (CaldatraCameraUIManager.Instance != null)
            {
                CaldatraCameraUIManager.Instance.UpdateCameraNamePlateEnable(viewType);
                CaldatraCameraUIManager.Instance.CameraNamePlateButtonSet();
            }
            
            // Zoom and clamping have already run above, so they also apply in Fps view; dragging
            // and avatar hiding do not.
            if (viewType != CameraViewType.Tps) { return; }
            
            MoveControllerNonVR? movecontNonVR = MoveController.Instance as MoveControllerNonVR;
            if (movecontNonVR == null) { return; }

            if (Input.GetMouseButtonDown(0) && !onGui)
            {
                // マウスが押された時
                camAngle = (Vector2)photoCam.transform.localEulerAngles;
                // Seeds the drag from the camera's current angles and pointer, so the first move
                // continues from where the camera is instead of jumping.
                mousePos = Input.mousePosition;
            }
            else if (Input.GetMouseButton(0) && !onGui)
            {
                // マウスが押されている時
                camAngle.x -= (Input.mousePosition.y - mousePos.y) * camRotSpeed;
                camAngle.y -= (mousePos.x - Input.mousePosition.x) * camRotSpeed;
                // Pitch is wrapped into 0..360 so the checks below can tell upward from downward
                // tilt; yaw is left unwrapped.
                camAngle.x = Mathf.Repeat(camAngle.x, 360.0f);

                float upperLimit = limit;
                float lowerLimit = 360.0f - upperLimit;

                // Keeps pitch within limit degrees of level: with limit 80, a pitch of 95 becomes
                // 80 and a pitch of 250 becomes 280, that is -80.
                if (camAngle.x > upperLimit && camAngle.x < 180)
                {
                    camAngle.x = upperLimit;
                }

                if (camAngle.x < lowerLimit && camAngle.x > 180)
                {
                    camAngle.x = lowerLimit;
                }

                photoCam.transform.rotation = Quaternion.Euler(camAngle.x, camAngle.y, 0);
                // Roll is always zero. This local-angle assignment is the one that stands after
                // the world rotation set just above.
                photoCam.transform.localEulerAngles = camAngle;

                mousePos = Input.mousePosition;
            }

            if (Input.GetMouseButtonDown(1) && !onGui)
            {
                mousePos = Input.mousePosition;
            }
            else if (Input.GetMouseButton(1) && !onGui)
            {
                // Drag is measured as a fraction of screen size, so dragging half the screen width
                // with camPosSpeed 2 moves the camera 1 unit along its own right axis.
                float x = (mousePos.x - Input.mousePosition.x) / Screen.width;
                float y = (mousePos.y - Input.mousePosition.y) / Screen.height;
                x *= camPosSpeed;
                y *= camPosSpeed;

                photoCam.transform.position += photoCam.transform.rotation * new Vector3(-x, -y, 0);
                mousePos = Input.mousePosition;
            }
            
            Vector2 avatartrans = new(SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera.transform.position.x,
                SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera.transform.position.z);
            float avatarheight = SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera.transform.position.y -SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans.position.y;
            Vector2 lookattrans = new (SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans.position.x,
                SingletonMonoBehaviour<CameraModeManager>.Instance.TPSLookAtTrans.position.z);
            // The avatar is shown when the horizontal gap is over 0.3, or under 0.3 with the
            // avatar camera more than 0.6 above the look-at point. A gap of exactly 0.3 hides it.
            bool showup = (avatartrans - lookattrans).magnitude > AVATAR_SIDE_HIDDEN_DISTANCE ||
                          ((avatartrans - lookattrans).magnitude < AVATAR_SIDE_HIDDEN_DISTANCE && avatarheight > AVATAR_TOP_HIDDEN_DISTANCE);
            SingletonMonoBehaviour<MoveManager>.Instance.AvatarShowUpdate(showup);
        }

        private void ZoomUpdate()
        {
            // zoomIn and zoomOut are cleared at the end, so each request moves the camera one
            // zoomSpeed step along its forward axis.
            if (zoomIn)
            {
                photoCam.transform.position += photoCam.transform.rotation * new Vector3(0, 0, zoomSpeed);
            } else if (zoomOut)
            {
                photoCam.transform.position += photoCam.transform.rotation * new Vector3(0, 0, -zoomSpeed);
            }

            //カメラが移動限界に行かないようにする
            Vector3 center = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans.position;
            // The clamp runs on every call, so panning past the radius is also pulled back. At
            // distance 5 with zoomlimit 3, the camera is moved to 3 units from the centre along
            // the same direction.
            if (Vector3.Distance(photoCam.transform.position, center) > zoomlimit)
            {
                Vector3 v = photoCam.transform.position - center;
                v.Normalize();
                photoCam.transform.position = center + v * zoomlimit;
            }

            zoomIn = false; 
            zoomOut = false; 
        }
        
        public override void ResetCameraMode()
        {
            SetCurrentViewType();
        }
        
        public override void ForceCameraLookAt()
        {
        }

        public override void SetControllType()
        {
            // 操作方式切替
            if (MoveController.Instance is MoveControllerNonVR moveConroller){
                moveConroller.ChangeControllType(MoveControllerNonVR.ControllType.Tps);
            }
        }
        
        public override void ChangeViewType(CameraViewType viewType)
        {
            // 一人称・三人称固定
            if (viewType != CameraViewType.Fps && viewType != CameraViewType.Tps)
            {
                return;
            }
            
            SingletonMonoBehaviour<CameraModeManager>.Instance.IsNowSelfieCam = false;
            // 視点カメラ切替
            this.viewType = viewType;
            SetControllType();
            
            // The camera is turned to face the follow point each time the view type is switched.
            photoCam.transform.LookAt(SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans.position);
            CurrentLookAtTransform = SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans;
            CurrentCamera = photoCam;
            
            photoCam.gameObject.SetActive (true);
        }

        /// <summary>
        /// The camera is placed only when CaldatraTrans exists. Otherwise the position and the current
        /// camera stay as they were.
        /// </summary>
        public void SetCaldatraTransPos()
        {
            if (SingletonMonoBehaviour<CameraModeManager>.Instance.CaldatraTrans != null)
            {
                photoCam.transform.position = SingletonMonoBehaviour<CameraModeManager>.Instance.CaldatraTrans.position;
                CurrentLookAtTransform =  SingletonMonoBehaviour<CameraModeManager>.Instance.FPSFollowTrans;
                CurrentCamera =  photoCam;
            }
        }

        protected override void DisableAllCamera()
        {
            // Clears both targets before deactivating the camera object.
            photoCam.SetLookAt(null);
            photoCam.SetFollowTarget(null);
            photoCam.gameObject.SetActive(false);
        }
    }
}
