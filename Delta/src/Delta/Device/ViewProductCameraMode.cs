/*
 * Lets the user inspect a product object in 3D. The TPS camera follows and looks at a child object
 * named Ghost, which Initialize places on the product passed in. Each frame Update reads touch
 * input on smartphones and mouse input elsewhere. One finger or the left button rotates the
 * product itself, two-finger drag or the right button moves Ghost in the camera plane, and pinch
 * or scroll changes a 0..1 zoom value that forceZoom passes to the camera. A gesture that starts
 * on UI other than ClickBlockScreen is ignored until released.
 */
using System.Collections.Generic;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

#nullable enable
namespace Delta.Device
{
    /// <summary>
    /// 商品PVカメラの切り替えを管理
    /// </summary>
    public class ViewProductCameraMode : CameraModeBase
    {
        [SerializeField] protected V3DCamera tpsCam = default!;

        //幽霊
        private GameObject? lookAtTarget_;
        /// <summary>
        /// Created in Awake as a child of this object; it must exist before ResetCameraMode or
        /// ChangeViewType point the camera at it.
        /// </summary>
        private GameObject Ghost = null!;

        //アバターを非表示にする距離
        private const float AVATAR_HIDDEN_DISTANCE = 0.3f; //アバターが見えなくなる距離


        /// <summary>
        /// The product's rotation and scale as saved on the first Initialize; GoBackGhost restores
        /// both and ResetCameraMode restores the rotation.
        /// </summary>
        private Quaternion lookAtTargetRotation_ = Quaternion.identity;
        private Vector3 lookAtTargetScale_ = Vector3.one;
        
        /// <summary>
        /// True once the rotation and scale have been saved, so a later Initialize does not save an
        /// already altered scale over them; GoBackGhost clears it.
        /// </summary>
        private bool initializedGhost_;
        
        /// <summary>
        /// Zoom level in 0..1 kept between gestures; 0.5 is the midpoint.
        /// </summary>
        private float localZoom = 0.5f;
        private const float CAMERA_DISTANCE_MIN = 1.0f;//カメラのズーム最小値
        private const float CAMERA_DISTANCE_MAX = 8.0f;//カメラのズーム最大値
        private const float CAMERA_DISTANCE_DEF = 2.5f;//カメラのズームデフォ値

        private Vector3 ray, line;

        private float mouseX;
        private float mouseY;

        //ピンチでカメラ移動
        private float lastD;
        private Vector3 eulerAngles_ = Vector3.zero;

        private bool touch1;
        private bool touch2;
        private Vector3 centerPosition_ = Vector3.zero;

        /// <summary>
        /// Set when an input begins on UI other than ClickBlockScreen; while it is set, Update
        /// ignores input until every touch or button is released.
        /// </summary>
        private bool holdFlag;
        /// <summary>
        /// Marks that the current touch sequence has already been checked against the UI, so the
        /// check runs once per sequence.
        /// </summary>
        private bool trigger;

        public override CameraMode Mode => CameraMode.ViewProduct;

        Vector3 cameraTransformUp_;
        Vector3 cameraTransformRight_;

        /// <summary>
        /// Zoom value during a pinch, copied into localZoom when the two-finger gesture ends.
        /// </summary>
        private float tempZoom_;
        /// <summary>
        /// Both flags start true with each two-finger gesture; whichever passes its threshold first
        /// turns the other off, so a gesture either zooms or pans, never both.
        /// </summary>
        private bool zoomEnabled_;
        private bool translateEnabled_;

        private void Awake()
        {
            Ghost = new GameObject("Ghost");
            Ghost.transform.SetParent(transform);
        }

        public override void Initialize(object? obj = null)
        {
            Debug.Log("ViewProductCameraMode:Initialize");
            // Runs before lookAtTarget_ is replaced, so the rotation reset inside it applies to
            // the previous product, if any.
            ResetCameraMode();
            ResetInputValue();
            lookAtTarget_ = (GameObject?)obj;
            if (obj != null)
            {
                if (!initializedGhost_)
                {
                    lookAtTargetRotation_ = lookAtTarget_.transform.rotation;
                    lookAtTargetScale_ = lookAtTarget_.transform.localScale;
                    // 表示対象の拡縮率とBoxColliderの拡縮率が違う時は
                    // 表示対象そのものの拡縮率をコライダーの拡縮率に合わせる
                    var bc = lookAtTarget_.GetComponent<BoxCollider>();
                    if (bc != null)
                    {
                        var mat1 = Matrix4x4.TRS(
                            Vector3.Scale(bc.center, lookAtTargetScale_),
                            Quaternion.identity,
                            Vector3.Scale(bc.size, lookAtTargetScale_)
                        );
                        var mat2 = Matrix4x4.Rotate(lookAtTargetRotation_);
                        var mat3 = mat1 * mat2;
                        // Example with no rotation: product scale (1,1,1) and collider height 2
                        // give a lossy y scale of 2. The factor is then 0.5, the product is scaled
                        // to 0.5 and the collider becomes 1 unit tall. A zero or negative result
                        // leaves the scale as it is.
                        if (mat3.lossyScale.y > 0)
                        {
                            float factor = 1 / mat3.lossyScale.y;
                            lookAtTarget_.transform.localScale = new Vector3(
                                lookAtTargetScale_.x * factor,
                                lookAtTargetScale_.y * factor,
                                lookAtTargetScale_.z * factor
                            );
                        }
                    }
                }

                Ghost.transform.position = lookAtTarget_.transform.position;
                // Only the product's saved yaw is used, turned half a turn; its pitch and roll do
                // not affect Ghost.
                Ghost.transform.localRotation =
                    Quaternion.Euler(new Vector3(0, 180, 0)) * Quaternion.Euler(new Vector3(0, lookAtTargetRotation_.eulerAngles.y, 0));
                Ghost.transform.localScale = Vector3.one;
                initializedGhost_ = true;
            }

            if (Ui3DView.instance != null)
            {
                // Resets the slider and localZoom to 0.5, which forceZoom maps to a camera zoom of
                // 0.
                Ui3DView.instance.slider.GetComponent<Slider>().value = 0.5f;
            }

            localZoom = 0.5f;
            
        }

        public void GoBackGhost()
        {
            // Needs a product from an earlier Initialize, and restores the values saved on the
            // first Initialize.
            lookAtTarget_.transform.rotation = lookAtTargetRotation_;
            lookAtTarget_.transform.localScale = lookAtTargetScale_;
            Ghost.transform.SetParent(transform);
            initializedGhost_ = false;
        }

        public override void OnChangeCameraMode()
        {
            //カメラのターゲットを解除
            tpsCam.SetFollowTarget(null);
            tpsCam.SetPrevPos();
            Camera avatarcam = SingletonMonoBehaviour<CameraModeManager>.Instance.AvatarCamera;
            //アバターカメラの座標をtpsカメラに合わせる
            avatarcam.transform.localPosition = tpsCam.transform.localPosition;
            // The avatar camera takes the TPS camera's local position and faces the product;
            // lookAtTarget_ must already be set.
            avatarcam.transform.LookAt(lookAtTarget_.transform);
        }

        public override void CameraModeUpdate(bool onGui)
        {
        }

        public override void ResetInputValue()
        {
            tpsCam.ResetInputValue();
        }

        public override void ResetCameraMode()
        {
            // Jumping and left-hand gimmick selection are enabled again on every reset.
            SingletonMonoBehaviour<MoveManager>.Instance.IsJumpable = true;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = true;

            //Ghostをカメラのターゲットにする
            if (tpsCam != null && Ghost != null)
            {
                tpsCam.SetLookAt(Ghost.transform);
                tpsCam.SetFollowTarget(Ghost.transform);
                tpsCam.SetInputAxisName("", "");
                // Camera distance is set back to the default 2.5 on each reset.
                tpsCam.radius = CAMERA_DISTANCE_DEF;
                if (lookAtTarget_ != null)
                {
                    lookAtTarget_.transform.rotation = lookAtTargetRotation_;
                }
            }
            
            SetCurrentViewType();
            base.ResetCameraMode();
        }
        
        public override void ForceCameraLookAt()
        {
        }

        public override void SetControllType()
        {
        }

        public override void ChangeViewType(CameraViewType viewType)
        {
            SingletonMonoBehaviour<CameraModeManager>.Instance.IsNowSelfieCam = false;
            // 視点カメラ切替
            this.viewType = viewType;
            SetControllType();

            // The TPS camera is used whatever view type is passed.
            CurrentCamera = tpsCam;
            ((V3DCamera)CurrentCamera).SetPrevPos();
            ((V3DCamera)CurrentCamera).ResetInputValueY();
            CurrentLookAtTransform = Ghost.transform;
            CurrentFollowTransform = Ghost.transform;

            if (tpsCam.gameObject.activeSelf && CurrentCamera.gameObject != tpsCam.gameObject)
            {
                tpsCam.gameObject.SetActive(false);
            }

            CurrentCamera.gameObject.SetActive(true);
            CurrentCamera.UpdateCameraState();
        }

        protected override void DisableAllCamera()
        {
            tpsCam.SetFollowTarget(null);
            tpsCam.SetLookAt(null);
        }

        public void Update()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
            {
                int touchCount = TouchUtility.GetTouchCount();
                // sliderとしてペットボトルを動かしている場合
                Ui3DView.instance?.ZoomValueChanged(forceZoom);
                if (holdFlag)
                {
                    if (touchCount >= 1)
                    {
                        return;
                    }
                    else
                    {
                        holdFlag = false;
                    }
                }

                if (touchCount >= 1)
                {
                    // The UI check runs only on the first frame with a touch; trigger is cleared
                    // once all fingers lift.
                    if (!trigger)
                    {
                        trigger = true;
                        //マウスが当たっている判定
                        bool canRotate = false;
                        // Only the topmost UI hit under each touch is looked at. A touch over
                        // ClickBlockScreen allows the gesture, while a touch over other UI or over
                        // no UI at all sets holdFlag.
                        for (int i = 0; i < touchCount; i++)
                        {
                            PointerEventData pointData = new PointerEventData(EventSystem.current);
                            pointData.position = TouchUtility.GetTouchPosition(i);
                            List<RaycastResult> RayResult = new List<RaycastResult> { };
                            EventSystem.current.RaycastAll(pointData, RayResult);
                            if (RayResult.Count > 0)
                            {
                                //調べる必要はないが判定のため
                                RaycastResult result = RayResult[0];
                                if (result.gameObject.name == "ClickBlockScreen")
                                {
                                    canRotate = true;
                                    break;
                                }
                            }
                        }
                        if (!canRotate)
                        {
                            holdFlag = true;
                        }
                    }
                }
                else
                {
                    trigger = false;
                }
                var touchState0 = TouchUtility.GetTouchState(0);
                var touchState1 = TouchUtility.GetTouchState(1);
                // Rotation needs exactly one finger; when the count changes, the rotation ends and
                // RotOff is sent.
                if (touchCount == 1 && touchState0 != TouchUtility.TouchState.None)
                {
                    if (!touch1)
                    {
                        touch1 = true;
                        Ui3DView.instance?.RotOn();

                        //開始時の回転情報
                        eulerAngles_ = lookAtTarget_.transform.localEulerAngles;
                    }

                    if (touchState0 == TouchUtility.TouchState.Moved)
                    {
                        Vector3 cameraTransformUp = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.up;
                        Vector3 cameraTransformRight = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.right;
                        Vector3 tempEul = Vector3.zero;
                        float mulValue = 0.2f;
                        Vector3 val = TouchUtility.GetTouchDeltaPosition(0);
                        float deltaX = val.x * mulValue;
                        float deltaY = val.y * mulValue;
                        // The camera axes scaled by finger movement are used as Euler angles and
                        // applied in world space before the current rotation. A 10-pixel
                        // horizontal move with camera up (0,1,0) gives Euler(0,-2,0), which turns
                        // the product 2 degrees about the vertical axis.
                        Quaternion q = Quaternion.Euler(tempEul - cameraTransformUp * deltaX + cameraTransformRight * deltaY);
                        Quaternion r = lookAtTarget_.transform.rotation;
                        lookAtTarget_.transform.rotation = q * r;
                    }
                }
                else if(touch1)
                {
                    touch1 = false;
                    Ui3DView.instance?.RotOff();
                }
                if (touchCount == 2)
                {
                    Vector3 touchPos0 = TouchUtility.GetTouchPosition(0);
                    Vector3 touchPos1 = TouchUtility.GetTouchPosition(1);

                    if (!touch2)
                    {
                        touch2 = true;
                        translateEnabled_ = true;
                        zoomEnabled_ = true;
                        Ui3DView.instance?.MoveOn();
                        //開始時のカメラ向き
                        cameraTransformUp_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.up;
                        cameraTransformRight_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.right;
                        //２点間の距離を記録
                        lastD = Vector3.Distance(touchPos0, touchPos1) * 0.001f;
                        // ２点間の距離をズーム
                        localZoom = tempZoom_ = Ui3DView.instance?.getZoomValue() ?? 0.5f;
                        centerPosition_ = (touchPos0 + touchPos1) / 2;
                    }

                    if (touchState0 == TouchUtility.TouchState.Moved && touchState1 == TouchUtility.TouchState.Moved)
                    {
                        //片方の指を移動させただけではズームにならないように
                        Vector3 centerPosition = (touchPos0 + touchPos1) / 2;
                        float centerdistance = Vector3.Distance(centerPosition_, centerPosition);
                        if (zoomEnabled_)
                        {
                            // Zoom is considered only while panning has not taken over and the
                            // finger midpoint stays within 40 pixels of its start; otherwise
                            // control falls through to panning.
                            if (!translateEnabled_ || (translateEnabled_ && Mathf.Abs(centerdistance) < 40))
                            {
                                //二点の距離
                                float d = Vector3.Distance(touchPos0, touchPos1)*0.001f;
                                float deltaD = lastD - d;
                                //ズームイン移行の処理
                                if (Mathf.Abs(deltaD) > 0.02f)
                                {
                                    translateEnabled_ = false;
                                    tempZoom_ = localZoom - (deltaD - Mathf.Sign(deltaD) * 0.02f);
                                    tempZoom_ = Mathf.Clamp(tempZoom_, 0.0f, 1.0f);
                                    Ui3DView.instance?.setZoomValue(tempZoom_);
                                }
                                // Returns even inside the dead zone, so small pinches neither zoom
                                // nor pan.
                                return;
                            }
                        }
                        if (translateEnabled_)
                        {
                            // Once panning starts, zoom stays off until the fingers lift.
                            zoomEnabled_ = false;
                            //カメラ移動
                            Vector3 val = TouchUtility.GetTouchDeltaPosition(0);
                            const float mulValue = 0.001f;
                            float deltaX = val.x * mulValue;
                            float deltaY = val.y * mulValue;
                            // Ghost moves against the first finger at 0.001 units per pixel, along
                            // the camera axes captured when the gesture began.
                            Ghost.transform.position -= cameraTransformUp_ * deltaY;
                            Ghost.transform.position -= cameraTransformRight_ * deltaX;
                            return;
                        }
                    }
                }
                else
                {
                    if (touch2)
                    {
                        // Commits the pinch zoom only when a two-finger gesture has just ended.
                        localZoom = tempZoom_;
                    }
                    touch2 = false;
                    Ui3DView.instance?.MoveOff();
                    return;
                }
            }
            else
            {
                if (holdFlag)
                {
                    if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
                    {
                        return;
                    }
                    else
                    {
                        holdFlag = false;
                    }
                }

                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    // Only presses over UI are checked, so clicks elsewhere are always allowed,
                    // unlike touches.
                    if (EventSystem.current.IsPointerOverGameObject())
                    {
                        bool canRotate = false;
                        PointerEventData pointData = new PointerEventData(EventSystem.current);
                        pointData.position = Input.mousePosition;
                        List<RaycastResult> RayResult = new List<RaycastResult> { };
                        EventSystem.current.RaycastAll(pointData, RayResult);
                        if (RayResult.Count > 0)
                        {
                            //調べる必要はないが判定のため
                            RaycastResult result = RayResult[0];
                            if (result.gameObject.name == "ClickBlockScreen")
                            {
                                canRotate = true;
                            }
                        }

                        if (!canRotate)
                        {
                            holdFlag = true;
                        }
                    }
                }

                if (Input.GetMouseButtonDown(0))
                {
                    Ui3DView.instance?.RotOn();
                    //開始時の回転情報
                    eulerAngles_ = lookAtTarget_.transform.localEulerAngles;
                }
                if (Input.GetMouseButton(0))
                {
                    Vector3 cameraTransformUp = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.up;
                    Vector3 cameraTransformRight = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.right;
                    Vector3 tempEul = Vector3.zero;
                    // マウスの移動量を10倍にする
                    float deltaRot = 10f;
                    float deltaX = Input.GetAxis("Mouse X") * deltaRot;
                    float deltaY = Input.GetAxis("Mouse Y") * deltaRot;
                    // Same rotation as with one finger, driven by the mouse axes: a Mouse X of 0.5
                    // turns the product 5 degrees about the camera's up axis.
                    Quaternion q = Quaternion.Euler(tempEul - cameraTransformUp * deltaX + cameraTransformRight * deltaY);
                    Quaternion r = lookAtTarget_.transform.rotation;
                    lookAtTarget_.transform.rotation = q * r;
                }
                if (Input.GetMouseButtonUp(0))
                {
                    Ui3DView.instance?.RotOff();
                }

                if (Input.GetMouseButtonDown(1))
                {
                    Ui3DView.instance?.MoveOn();
                    //開始時のカメラ向き
                    cameraTransformUp_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.up;
                    cameraTransformRight_ = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.transform.right;
                }

                if (Input.GetMouseButton(1))
                {
                    // 対象がカメラの向きに対して上下左右に動いてる
                    float deltaMult = 0.1f;
                    float deltaX = Input.GetAxis("Mouse X") * deltaMult;
                    float deltaY = Input.GetAxis("Mouse Y") * deltaMult;
                    // Pans Ghost 0.1 units per unit of mouse axis, against the mouse direction.
                    Ghost.transform.position -= cameraTransformUp_ * deltaY;
                    Ghost.transform.position -= cameraTransformRight_ * deltaX;
                }
                if (Input.GetMouseButtonUp(1))
                {
                    Ui3DView.instance?.MoveOff();   
                }

                Ui3DView.instance?.ZoomValueChanged(forceZoom);
                // マウス入力によるズーム
                float value = Input.GetAxis("Mouse ScrollWheel");
                if (value != 0)
                {
                    // A scroll of 0.1 raises localZoom by 0.05. The value is clamped to 0..1 and
                    // applied to both the camera and the view's zoom control.
                    localZoom += value * 0.5f;
                    localZoom = Mathf.Clamp(localZoom, 0, 1);
                    forceZoom(localZoom);
                    Ui3DView.instance?.setZoomValue(localZoom);
                }
            }
        }

        private void forceZoom(float f)
        {
            // Maps the 0..1 zoom value linearly to -2..2: 0 gives -2, 0.5 gives 0 and 1 gives 2.
            tpsCam.Zoom(f * 4f - 2f);
        }
    }
}
