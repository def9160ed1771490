/*
 * Turns screen-based input into first- or third-person camera motion and avatar movement for
 * non-VR devices. Each frame OnUpdate has the subclass fill axisInput, dragInput and zoom state
 * through InputUpdate and ZoomUpdate, then updates the camera mode manager. The subclass then runs
 * FpsTypeUpdate or TpsTypeUpdate, which turn axisInput into a world-space move vector and rotate
 * the view from dragInput, and MoveUpdate, which hands that move to the move manager as a target.
 * Initialize must run first: it creates the look-at and follow helper transforms and gives them,
 * with the camera, to the camera mode manager. ChangeControllType carries the current view
 * direction across a switch, and the Update*Transform methods reposition the helpers whenever
 * scale, height or CameraOffset matter.
 */
using Cinemachine;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;
using Delta.VtClient;
using System;
using Delta.Avatar;

namespace Delta.Device
{
    public abstract class MoveControllerNonVR : MoveController
    {
        /// <summary>
        /// Layer whose culling-mask bit ChangeControllType clears in first person and sets in third
        /// person, so the player's own avatar is drawn only in third person.
        /// </summary>
        private const string PLAYER_LAYER = "Delta_Player";

        /// <summary>
        /// Taken from head in Initialize; ChangeControllType reads its direction and edits its
        /// culling mask.
        /// </summary>
        protected Camera cam;
        /// <summary>
        /// Parent of TPSLookAtTransform. Initialize and ChangeControllType dereference both anchors
        /// without a null check, so both must be assigned.
        /// </summary>
        [SerializeField]
        protected Transform tpsCameraPos = null;
        /// <summary>
        /// First-person anchor at head height, given to moveMgr as HeadObj; its rotation holds the
        /// FPS yaw and pitch, and in FPS mode MoveUpdate turns the avatar to it.
        /// </summary>
        [SerializeField]
        protected Transform fpsCameraPos = null;

        /// <summary>
        /// Helpers created by Initialize only when still null; the look-at helpers sit under the
        /// two anchors, the follow helpers under this transform, and UpdateCameraLookAtTransform
        /// and UpdateCameraFollowTransform set their positions.
        /// </summary>
        protected Transform FPSLookAtTransform;
        protected Transform TPSLookAtTransform;
        protected Transform FPSFollowTransform;
        protected Transform TPSFollowTransform;

        protected CinemachineBrain cinemachineBrain;

        /// <summary>
        /// Filled from CameraModeManager.Instance by Initialize or SetCameraAvatarCustom if still
        /// null.
        /// </summary>
        public CameraModeManager cameraModeMgr { get; protected set; }

        [SerializeField]
        protected ControllType controllType;
        /// <summary>
        /// Fps is the first member and so has value 0; MoveUpdate's (int)controllType != 0 checks
        /// therefore mean Tps.
        /// </summary>
        public enum ControllType
        {
            Fps,
            Tps,
        }

        protected float yaw = 0;
        protected float pitch = 0;

        /// <summary>
        /// Slerp fraction used once per TPS update, so 0.3 turns the avatar 30% of the remaining
        /// angle each frame.
        /// </summary>
        [SerializeField]
        protected float avatarRotAdjust = 0.3f;

        /// <summary>
        /// World-space displacement already multiplied by moveMgr.moveSpeed; MoveUpdate targets
        /// transform.position + move, and Vector3.zero means no step this frame.
        /// </summary>
        protected Vector3 move = Vector3.zero;
        /// <summary>
        /// Avatar heading MoveUpdate uses in TPS mode; it persists between frames so Slerp can ease
        /// toward new directions.
        /// </summary>
        protected Quaternion tpsAvatarViewRot = Quaternion.identity;

        /// <summary>
        /// In static camera mode the PC ZoomUpdate sets this to scroll amount times
        /// zoomSensitivity; ResetCameraZoom sets it to 0.
        /// </summary>
        public float ZoomInput { get; set; } = 0.5f;
        [SerializeField]
        protected float zoomSensitivity = 2f;

        protected float cameraZoomValue = 0f;

        /// <summary>
        /// Easing fraction and gain for mouse drags, read by the PC InputUpdate for the active
        /// control type; the fraction is scaled by 100 * deltaTime and capped at 1 there.
        /// </summary>
        [SerializeField]
        protected float tpsLeap = 0.1f;
        [SerializeField]
        protected float tpsSpeed = 1f;
        [SerializeField]
        protected float fpsLeap = 0.1f;
        [SerializeField]
        protected float fpsSpeed = 0.1f;
        /// <summary>
        /// Filled by InputUpdate each frame: axisInput x is strafe (or turn in roll mode) and y is
        /// forward/back; dragInput is the view rotation delta.
        /// </summary>
        protected Vector2 axisInput = Vector2.zero;
        protected Vector2 dragInput = Vector2.zero;

        /// <summary>
        /// Last axisInput MoveUpdate saw; when input changes to zero, player movement is
        /// re-enabled.
        /// </summary>
        Vector2 keepAxisInput = Vector2.zero;



        public ControllType GetControllType()
        {
            return controllType;
        }

        public float CameraZoomValue => cameraZoomValue;
        public UnityEngine.Vector2 AxisInput => axisInput;
        public UnityEngine.Vector2 DragInput => dragInput;
        /// <summary>
        /// Order matters here: cam and cameraModeMgr must be set before ChangeControllType reads
        /// them, and ChangeControllType fetches moveMgr from MoveManager.Instance if it is still
        /// missing, before SetOnUpdateAvatarHeight uses it.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if (head)
            {
                cinemachineBrain = head.GetComponent<CinemachineBrain>();
                PostProcessLayer postPostProcessLayer = head.GetComponent<PostProcessLayer>();
                // When the head has a PostProcessLayer that is disabled, every listener on the
                // brain's camera cut event is removed.
                if (postPostProcessLayer && !postPostProcessLayer.enabled)
                {
                    if (cinemachineBrain)
                    {
                        cinemachineBrain.m_CameraCutEvent.RemoveAllListeners();
                    }
                }

                cam = head.GetComponent<Camera>();
                head.transform.localRotation = Quaternion.identity;
            }
            // Both anchors start with no local rotation, so FPS yaw lives on this transform and
            // pitch on fpsCameraPos.
            fpsCameraPos.localRotation = Quaternion.identity;
            tpsCameraPos.localRotation = Quaternion.identity;

            // Each helper is created once; calling Initialize again reuses the existing objects.
            if (FPSLookAtTransform == null)
            {
                FPSLookAtTransform = new GameObject().transform;
                FPSLookAtTransform.name = "FPSLookAt";
                FPSLookAtTransform.SetParent(fpsCameraPos.transform);
            }

            if (TPSLookAtTransform == null)
            {
                TPSLookAtTransform = new GameObject().transform;
                TPSLookAtTransform.name = "TPSLookAt";
                TPSLookAtTransform.SetParent(tpsCameraPos.transform);
            }

            if (FPSFollowTransform == null)
            {
                FPSFollowTransform = new GameObject().transform;
                FPSFollowTransform.name = "FPSFollow";
                FPSFollowTransform.SetParent(transform);
            }

            if (TPSFollowTransform == null)
            {
                TPSFollowTransform = new GameObject().transform;
                TPSFollowTransform.name = "TPSFollow";
                TPSFollowTransform.SetParent(transform);
            }

            if (cameraModeMgr == null)
            {
                cameraModeMgr = CameraModeManager.Instance;
            }

            if (moveMgr)
            {
                moveMgr.HeadObj = fpsCameraPos;
            }
            // Anchor sits DEFAULT_HEAD_HEIGHT above this transform; avatar size is handled later
            // by scaling this transform, not by moving the anchor.
            fpsCameraPos.localPosition = Vector3.up * DEFAULT_HEAD_HEIGHT;

            // controllType still holds its serialized value here, so a Tps setting takes the
            // Tps-to-Fps branch; either way the player layer is removed from the culling mask.
            ChangeControllType(ControllType.Fps);

            // Lets moveMgr call OnUpdateAvatarHeight so the helpers are repositioned when the
            // avatar height changes.
            moveMgr.SetOnUpdateAvatarHeight(OnUpdateAvatarHeight);

            cameraModeMgr.AvatarCamera = cam;
            cameraModeMgr.FPSLookAtTrans = FPSLookAtTransform;
            cameraModeMgr.TPSLookAtTrans = TPSLookAtTransform;
            cameraModeMgr.FPSFollowTrans = FPSFollowTransform;
            cameraModeMgr.TPSFollowTrans = TPSFollowTransform;
            cameraModeMgr.Initialize();
        }

        /// <summary>
        /// Input is read before zoom and before the camera mode update so both use this frame's
        /// values; subclasses run their movement after this base call.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            InputUpdate();
            ZoomUpdate();
            cameraModeMgr.UpdateCurrentCameraMode(onGUI);
        }

        public void ResetCameraZoom()
        {
            cameraZoomValue = 0f;
            ZoomInput = 0f;
        }

        protected abstract void ZoomUpdate();

        protected abstract void InputUpdate();

        /// <summary>
        /// Example: axis (1,1), moveSpeed 2, camera forward (0,0,1) and right (1,0,0) give move
        /// (2,0,2); in roll mode x is ignored here (it turns the view in FpsCameraUpdate), giving
        /// (0,0,2). The mode's vectors fall back to world axes when no mode instance exists, and a
        /// selected gimmick camera overrides both.
        /// </summary>
        protected virtual void FpsTypeUpdate()
        {
            if (!moveMgr)
            {
                return;
            }
            CameraModeBase currentCameraModeInstance = CameraModeManager.GetCurrentCameraModeInstance();
            var h_forward = currentCameraModeInstance ? currentCameraModeInstance.GetCameraForward() : Vector3.forward;
            var h_right = currentCameraModeInstance ? currentCameraModeInstance.GetCameraRight() : Vector3.right;

            Camera gimmickCamera = IW_Bridge.Instance?.GetSelectedGimmickCamera();
            if (gimmickCamera != null)
            {
                h_forward = gimmickCamera.transform.forward;
                h_right = gimmickCamera.transform.right;
            }

            Vector2 smartPhoneAxis = SmartPhoneAxis(axisInput);

            if (moveTypeLRisRoll)
            {
                move = h_forward * smartPhoneAxis.y * moveMgr.moveSpeed;
            }
            else
            {
                move = (h_forward * smartPhoneAxis.y + h_right * smartPhoneAxis.x) * moveMgr.moveSpeed;
            }

            // With axis input but zero move, such as roll mode with only x pressed, the
            // move-direction animation parameter is reset to 0 while not jumping.
            if (!moveMgr.IsJumping && smartPhoneAxis != Vector2.zero && UserInfoManager.Instance.IsAvatarParam() && move == Vector3.zero)
            {
                UserInfoManager.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
            }

            // The view turns after move is computed, so this frame's move uses last frame's
            // facing.
            FpsCameraUpdate();
        }

        /// <summary>
        /// Returns the input unchanged; every axis read in this class goes through it.
        /// </summary>
        Vector2 SmartPhoneAxis(Vector2 tmpAxisInput)
        {
            return tmpAxisInput;
        }

        /// <summary>
        /// Blocks FPS looking while the pointer is on GUI; subclasses may add conditions.
        /// </summary>
        protected virtual bool CanFpsCameraUpdate()
        {
            return !onGUI;
        }

        /// <summary>
        /// Yaw goes onto this transform around Y only, from its current yaw plus drag x *
        /// mouseSpeed * ReverseCam.x (plus x input times typeBCameraRollValueFPS in roll mode);
        /// pitch goes onto fpsCameraPos.
        /// </summary>
        protected virtual void FpsCameraUpdate()
        {
            if (!CanFpsCameraUpdate())
            {
                return;
            }
            var h = dragInput.x;
            var v = dragInput.y;

            Vector3 tmpCamEuler = Vector3.up * transform.eulerAngles.y;
            tmpCamEuler.y += h * moveMgr.mouseSpeed * ReverseCam.x;
            if (moveTypeLRisRoll)
            {
                Vector2 smartPhoneAxis = SmartPhoneAxis(axisInput);
                tmpCamEuler.y += smartPhoneAxis.x * typeBCameraRollValueFPS;
            }
            transform.eulerAngles = tmpCamEuler;

            Vector3 currentEuler = fpsCameraPos.eulerAngles;
            float angleMin = 80;
            float angleMax = 280;

            // Unity keeps euler x in [0,360); 80..180 is looking down past 80 and 180..280 looking
            // up past 80. Example: 95 becomes 80, 250 becomes 280, 300 is left alone. This clamp
            // runs before this frame's drag is added.
            if (angleMin < currentEuler.x && currentEuler.x < 180)
            {
                currentEuler.x = angleMin;
            }

            if (angleMax > currentEuler.x && currentEuler.x > 180)
            {
                currentEuler.x = angleMax;
            }
            fpsCameraPos.eulerAngles = currentEuler;

            tmpCamEuler = fpsCameraPos.eulerAngles;
            // Roll is cleared, and drag y is subtracted because a positive x rotation tilts down;
            // ReverseCam.y of -1 inverts this.
            tmpCamEuler.z = 0;
            tmpCamEuler.x += -v * moveMgr.mouseSpeed * ReverseCam.y;
            fpsCameraPos.eulerAngles = tmpCamEuler;

            // While standing still the avatar turns to the anchor's current world yaw.
            if (move == Vector3.zero && moveMgr.IsStanding)
            {
                moveMgr.SetAvatarRotationToLocalEulerAngles(Vector3.up * tmpCamEuler.y, false);
            }
        }

        /// <summary>
        /// Moves relative to head, or to a selected gimmick camera's transform. In roll mode with a
        /// gimmick camera the step follows the avatar's own forward instead, so turning the avatar
        /// changes where forward input goes.
        /// </summary>
        protected virtual void TpsTypeUpdate()
        {
            CameraModeBase currentCameraModeInstance = cameraModeMgr.CurrentCameraModeInstance;
            var h_forward = currentCameraModeInstance ? currentCameraModeInstance.GetCameraForward() : Vector3.forward;
            var h_right = currentCameraModeInstance ? currentCameraModeInstance.GetCameraRight() : Vector3.right;

            Vector2 smartPhoneAxis = SmartPhoneAxis(axisInput);

            var cameraTransform = head;
            bool isGimmickCamera = false;
            Camera gimmickCamera = IW_Bridge.Instance?.GetSelectedGimmickCamera();
            if (gimmickCamera != null)
            {
                cameraTransform = gimmickCamera.transform;
                isGimmickCamera = true;
            }


            if (moveTypeLRisRoll)
            {
                if (isGimmickCamera)
                {
                    move = smartPhoneAxis.y * moveMgr.AvatarPosTransform.forward * moveMgr.moveSpeed;
                }
                else
                {
                    move = smartPhoneAxis.y * cameraTransform.forward * moveMgr.moveSpeed;
                }
            }
            else
            {
                move = (smartPhoneAxis.x * cameraTransform.right + smartPhoneAxis.y * cameraTransform.forward) * moveMgr.moveSpeed;
            }
            // Resets the move-direction animation parameter when input exists but move is zero; in
            // roll mode only when there is no x input.
            if (!moveMgr.IsJumping && smartPhoneAxis != Vector2.zero && UserInfoManager.Instance.IsAvatarParam() && move == Vector3.zero)
            {
                if (moveTypeLRisRoll)
                {
                    if (smartPhoneAxis.x == 0)    //TypeBでの歩き状態 or 立ち状態切り替え前に旋回中、どちらでもない状態からEを持った状態で止まる　のどちらかの時だけ入る
                    {
                        UserInfoManager.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);
                    }
                }
                else
                {
                    UserInfoManager.Instance.SetAnimationParameter(moveMgr.MoveDirParam, 0);    //TypeAでの歩き状態 or 立ち状態で前後左右に動いていない状態　のどちらかの時だけ入る
                }
            }

            // Outside selfie view: in roll mode the heading is the avatar rotation turned by x *
            // typeBCameraRollValueTPS degrees (gimmick camera) or the target camera's flattened
            // forward; otherwise it eases toward the move direction only while input is held, so
            // release keeps the last facing.
            if (!cameraModeMgr.CurrentCameraModeInstance.isSelfieCam)
            {
                if (moveTypeLRisRoll)
                {
                    if (isGimmickCamera)
                    {
                        float tmpRollValue = axisInput.x * typeBCameraRollValueTPS;

                        tpsAvatarViewRot = moveMgr.AvatarPosTransform.rotation * Quaternion.AngleAxis(tmpRollValue, Vector3.up);
                    }
                    else
                    {
                        Quaternion camViewRot = Quaternion.identity;
                        // Example: forward (0,-0.6,0.8) flattens to (0,0,0.8) and normalizes to
                        // (0,0,1), so camera pitch never tilts the avatar.
                        Vector3 moveXZ = new Vector3(DeviceTypeManager.Instance.TargetCamera.transform.forward.x, 0, DeviceTypeManager.Instance.TargetCamera.transform.forward.z);  //xとzだけの方向情報
                        moveXZ.Normalize();
                        camViewRot.SetLookRotation(moveXZ, Vector3.up);
                        tpsAvatarViewRot = camViewRot;
                    }
                }
                else
                {
                    if (axisInput != Vector2.zero)
                    {
                        tpsAvatarViewRot = Quaternion.Slerp(tpsAvatarViewRot, Quaternion.LookRotation(new Vector3(move.x, 0, move.z)), avatarRotAdjust);
                    }
                }

            }
            else if (!cameraModeMgr.isCameraChanging)  // サイドビューの切り替え中で無くてステートがサイドビューの時に動く
            {
                if (cameraModeMgr.CurrentCameraModeInstance)
                {
                    // h_forward を、カメラからFollowTransformに伸びるベクトルと言う事にする
                    h_forward = cam.transform.position - cameraModeMgr.CurrentCameraModeInstance.CurrentFollowTransform.position;
                }
                // キャラクターからカメラへのベクトル
                Vector3 camToAvatarVec = smartPhoneAxis.x * cameraTransform.right * -smartPhoneAxis.y + h_forward;
                // The sideways term is non-zero only when both x and y are pressed: axis (1,1)
                // gives -right + h_forward, while (1,0) or (0,1) gives h_forward alone.
                tpsAvatarViewRot = Quaternion.Slerp(tpsAvatarViewRot, Quaternion.LookRotation(camToAvatarVec), avatarRotAdjust);
            }
        }

        /// <summary>
        /// Heading is fpsCameraPos in FPS and tpsAvatarViewRot in TPS; only its yaw reaches the
        /// avatar.
        /// </summary>
        protected virtual void MoveUpdate()
        {
            bool nowSelfie = cameraModeMgr.IsNowSelfieCam && !cameraModeMgr.isCameraChanging;
            var rot = controllType == ControllType.Fps
                ? fpsCameraPos.rotation
                : tpsAvatarViewRot;
            // Movement disabled elsewhere stays off until axis input changes to zero, i.e. until
            // the user releases the keys.
            if (keepAxisInput != axisInput)
            {
                keepAxisInput = axisInput;
                if (axisInput == Vector2.zero)
                {
                    moveMgr.playerMoveEnabled = true;
                }
            }
            if (!moveMgr.playerMoveEnabled)
            {
                return;
            }
            // Roll mode: the avatar takes the heading whenever standing, even without a move; in
            // TPS the x input also yaws the camera. This method only ever sets TypeBCameraRoll to
            // true.
            if (moveTypeLRisRoll)
            {
                if (!moveMgr.enabledRote) return;
                if (moveMgr.IsStanding && moveMgr.AvatarPosTransform != null)//立ち状態だったら
                {
                    rot = Quaternion.Euler(0, rot.eulerAngles.y, 0);
                    moveMgr.AvatarPosTransform.rotation = rot;
                }
                float tmpRollValue = axisInput.x * typeBCameraRollValueTPS;
                if ((int)controllType != 0)
                {
                    CameraModeManager.Instance.NormalModeTPSCameraYaw(tmpRollValue);
                }
                if (tmpRollValue != 0)
                {
                    TypeBCameraRoll = true;
                }
                // nowSelfie sends a target even when move is zero, which targets the current
                // position; in TPS fpsCameraPos is kept at the avatar's yaw.
                if ((move != Vector3.zero || nowSelfie) && moveMgr.IsStanding)
                {
                    moveMgr.SetTarget(transform.position + move, Quaternion.identity, MoveCallBack);

                    if ((int)controllType != 0)
                    {
                        fpsCameraPos.rotation = Quaternion.Euler(0, moveMgr.AvatarPosTransform.eulerAngles.y, 0);
                    }
                }
            }
            else
            {
                // Non-roll mode turns the avatar only while it is actually moving (or in selfie
                // view) and standing.
                if ((move != Vector3.zero || nowSelfie) && moveMgr.IsStanding)
                {
                    if (!moveMgr.enabledRote) return;
                    rot = Quaternion.Euler(0, rot.eulerAngles.y, 0);
                    moveMgr.AvatarPosTransform.rotation = rot;
                    moveMgr.SetTarget(transform.position + move, Quaternion.identity, MoveCallBack);

                    if ((int)controllType != 0)
                    {
                        fpsCameraPos.rotation = Quaternion.Euler(0, moveMgr.AvatarPosTransform.eulerAngles.y, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Scales this transform uniformly by custom head height over DEFAULT_HEAD_HEIGHT: a head
        /// twice the default height gives scale (2,2,2); a non-positive height counts as default,
        /// giving 1. A custom avatar without CameraTransform keeps the current scale.
        /// </summary>
        public override void SetCameraAvatarCustom()
        {
            if (UserInfoManager.Instance.IsAvatarCustom())
            {
                if (UserInfoManager.Instance.AvatarInfo.AvatarCustom.CameraTransform != null)
                {
                    var root_to_head = GetVecRootTo(UserInfoManager.Instance.AvatarInfo.AvatarCustom.CameraTransform);

                    if (root_to_head.y <= 0)//設定されていなかったら
                    {
                        root_to_head.y = DEFAULT_HEAD_HEIGHT;
                    }

                    float y_scale = root_to_head.y / DEFAULT_HEAD_HEIGHT;
                    root_to_head.x = y_scale;
                    root_to_head.y = y_scale;
                    root_to_head.z = y_scale;
                    transform.localScale = root_to_head;
                }
            }
            else
            {
                transform.localScale = Vector3.one;
            }

            if (cameraModeMgr == null)
            {
                cameraModeMgr = CameraModeManager.Instance;
            }
            // After the scale change the manager's one-frame coroutine is started and both helper
            // sets are repositioned for the new size.
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());

            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }


        public void ChangeCameraMode(CameraMode mode)
        {
            cameraModeMgr.ChangeCameraMode(mode);
        }

        /// <summary>
        /// moveMgr is fetched lazily; with no MoveManager the call only logs and changes nothing,
        /// not even controllType.
        /// </summary>
        public void ChangeControllType(ControllType mode)
        {
            if (!moveMgr)
            {
                if (!MoveManager.HasInstance)
                {
                    Debug.Log($"Could not get an instance of {nameof(MoveManager)}");
                    return;
                }
                moveMgr = MoveManager.Instance;
            }
            // Camera angles are captured before any anchor is changed.
            Vector3 tmpEulaer = cam.transform.eulerAngles;

            switch (mode)
            {
                case ControllType.Fps:
                    // TPS to FPS: the anchor looks along the camera-to-anchor direction, so first
                    // person continues the third-person view, and the avatar takes the camera's
                    // yaw unless seated; in or just after selfie view the anchor instead looks at
                    // the camera.
                    if (controllType == ControllType.Tps)
                    {
                        if (!cameraModeMgr.IsNowSelfieCam && !cameraModeMgr.IsPrevSelfieCam)
                        {
                            fpsCameraPos.transform.rotation = Quaternion.LookRotation(fpsCameraPos.transform.position - cam.transform.position);
                            if (!moveMgr.OnChair)
                            {
                                Vector3 avatarEuler = new Vector3(0, tmpEulaer.y, 0);
                                moveMgr.SetAvatarRotationToLocalEulerAngles(avatarEuler, true);
                            }
                        }
                        else
                        {
                            fpsCameraPos.transform.LookAt(cam.transform);
                        }
                    }
                    else if (!cameraModeMgr.IsPrevSelfieCam)
                    {
                        fpsCameraPos.transform.eulerAngles = tmpEulaer;
                    }
                    else
                    {
                        fpsCameraPos.transform.rotation = Quaternion.LookRotation(-cam.transform.forward);
                    }

                    if (cam)
                    {
                        cam.cullingMask &= ~(1 << LayerMask.NameToLayer(PLAYER_LAYER));
                    }

                    break;

                case ControllType.Tps:
                    // In selfie view the TPS follow helper is turned 180 degrees around Y;
                    // otherwise its rotation is reset.
                    if (cameraModeMgr.IsNowSelfieCam)
                    {
                        fpsCameraPos.transform.rotation = Quaternion.LookRotation(cam.transform.forward);
                        TPSFollowTransform.localEulerAngles = Vector3.up * 180;
                    }
                    else
                    {
                        TPSFollowTransform.localEulerAngles = Vector3.zero;
                    }

                    // FPS to TPS seeds the avatar heading from the negated view vector: with no
                    // input it is -h_forward, opposite the camera's forward.
                    if (controllType == ControllType.Fps)
                    {
                        CameraModeBase currentCameraModeInstance = CameraModeManager.GetCurrentCameraModeInstance();
                        var h_forward = currentCameraModeInstance ? currentCameraModeInstance.GetCameraForward() : Vector3.forward;
                        Vector2 smartPhoneAxis = SmartPhoneAxis(axisInput);

                        Camera gimmickCamera = IW_Bridge.Instance?.GetSelectedGimmickCamera();
                        if (gimmickCamera != null)
                        {
                            h_forward = gimmickCamera.transform.forward;
                        }

                        var tmpVec = (smartPhoneAxis.x * head.transform.right * -smartPhoneAxis.y + h_forward) * -1;
                        tpsAvatarViewRot = Quaternion.LookRotation(tmpVec);
                    }

                    if (cam)
                    {
                        cam.cullingMask |= 1 << LayerMask.NameToLayer(PLAYER_LAYER);
                    }
                    break;
            }

            // Assigned last because both branches compare against the previous type.
            controllType = mode;
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }

        /// <summary>
        /// Re-running the Tps branch while already Tps refreshes the follow rotation and culling
        /// mask without re-seeding the heading; the anchor, helpers and the current mode's inputs
        /// are then reset.
        /// </summary>
        public override void DeviceCameraSetting()
        {
            if (controllType == ControllType.Tps)
            {
                ChangeControllType(ControllType.Tps);
            }
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());
            fpsCameraPos.localRotation = Quaternion.identity;

            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
            CameraModeManager.GetCurrentCameraModeInstance().ResetInputValue();
        }

        /// <summary>
        /// FPS look-at sits 1 - CameraOffset ahead of its anchor (offset 0.3 gives local z 0.7);
        /// TPS look-at sits DEFAULT_HEAD_HEIGHT above its anchor and CameraOffset behind it.
        /// </summary>
        protected void UpdateCameraLookAtTransform()
        {
            if (FPSLookAtTransform == null || TPSLookAtTransform == null)
            {
                return;
            }
            Transform currentCameraTransform = fpsCameraPos;

            FPSLookAtTransform.localPosition = Vector3.forward - (Vector3.forward * moveMgr.CameraOffset);
            FPSLookAtTransform.localRotation = Quaternion.identity;

            currentCameraTransform = tpsCameraPos;

            TPSLookAtTransform.localPosition = Vector3.up * DEFAULT_HEAD_HEIGHT - (Vector3.forward * moveMgr.CameraOffset);
            TPSLookAtTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Local heights scale with this transform, but the backward CameraOffset shift is applied
        /// in world space, so it stays the same distance at any avatar scale.
        /// </summary>
        protected void UpdateCameraFollowTransform()
        {
            if (FPSFollowTransform == null || TPSFollowTransform == null)
            {
                return;
            }

            FPSFollowTransform.localPosition = Vector3.up * DEFAULT_HEAD_HEIGHT;

            TPSFollowTransform.localPosition = Vector3.zero;
            FPSFollowTransform.position -= transform.forward * moveMgr.CameraOffset;
            TPSFollowTransform.position -= transform.forward * moveMgr.CameraOffset;
        }

        IEnumerator DelayDisableCameraObject(GameObject cameraObj)
        {
            yield return null;
            cameraObj.SetActive(false);
        }

        /// <summary>
        /// Callback registered with moveMgr in Initialize; it does the same refresh as the end of
        /// SetCameraAvatarCustom.
        /// </summary>
        private void OnUpdateAvatarHeight()
        {
            StartCoroutine(cameraModeMgr.OneFrameDisableCurrentCamera());
            UpdateCameraLookAtTransform();
            UpdateCameraFollowTransform();
        }

        /// <summary>
        /// Does nothing when head had no CinemachineBrain.
        /// </summary>
        public void SetActiveCameraControllWithCinemachine(bool enable)
        {

            if (cinemachineBrain)
            {
                cinemachineBrain.enabled = enable;
            }
        }

        /// <summary>
        /// Unknown camViewType values fall back to Fps. The view type is skipped while
        /// cameraModeMgr is null, but the ReverseCam factors (1 or -1, used in FpsCameraUpdate) are
        /// always set.
        /// </summary>
        public override void AppConfigPropertySetting()
        {
            var type = CameraViewType.Fps;
            if (Enum.IsDefined(typeof(CameraViewType), Delta.Core.Utility.AppConfig.Instance.camViewType))
            {
                type = (CameraViewType)Delta.Core.Utility.AppConfig.Instance.camViewType;
            }
            cameraModeMgr?.ChangeCameraViewType(type);
            ReverseCam.x = Delta.Core.Utility.AppConfig.Instance.camXReverse ? -1f : 1f;
            ReverseCam.y = Delta.Core.Utility.AppConfig.Instance.camYReverse ? -1f : 1f;
        }
    }
}
