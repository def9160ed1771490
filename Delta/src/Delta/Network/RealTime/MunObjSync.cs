/*
 * Drives one remote avatar from received sync data. Awake caches animator parameter hashes, reads
 * movement settings from the MoveManager singleton, and registers twelve priority factors keyed by
 * NearcastType; the send-threshold methods later read and change those same keys. Each frame,
 * Update places hand IK targets and completes a pending chair request once the avatar is grounded
 * and idle. LateUpdate then pins the avatar to a ride-on gimmick, takes the next queued route
 * point, moves and turns the transform toward the received target pose, and updates jump,
 * animation, chair, emote and billboard state. GetAimingPos and GetAimingRot turn the received
 * pose into the target, using the attached object's frame when one is set.
 */
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Core;
using Delta.Device;
using Delta.Network;
using Delta.Ui;
using Delta.Ui.World;
using Delta.VRM;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.Chair;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Avatar;
using IwSdk.Component.RideOn;
using Delta.Network.RealTime;
using System;
using UnityEngine;
using VRM;

namespace Delta.Network.RealTime
{
    public partial class MunObjSync : MonoBehaviour
    {
        /// <summary>
        /// The enum value cast to ushort is the key that Awake registered the factor under, so any
        /// NearcastType passed here must be one of the twelve added there.
        /// </summary>
        public double GetSendTimeThreshold(NearcastType type)
        {
            return priorityFactor.GetSendTimeThreshold((ushort)type);
        }
        /// <summary>
        /// Changes the send threshold of a single sync channel, using the same ushort key scheme as
        /// GetSendTimeThreshold.
        /// </summary>
        public void SetSendTimeThreshold(NearcastType type, double sendTimeThreshold)
        {
            priorityFactor.SetSendTimeThreshold((ushort)type, sendTimeThreshold);
        }
        /// <summary>
        /// Applies one threshold to all twelve channels registered in Awake: the avatar transform,
        /// camera position and rotation, both hands, both feet and parent info.
        /// </summary>
        public void SetSendTimeThreshold(double sendTimeThreshold)
        {
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.AVATAR_TRANSFORM, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.CAMERA_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.CAMERA_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_HAND_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_HAND_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_HAND_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_HAND_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_FOOT_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.LEFT_FOOT_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_FOOT_POS, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.RIGHT_FOOT_ROT, sendTimeThreshold);
            priorityFactor.SetSendTimeThreshold((ushort)NearcastType.PARENT_INFO, sendTimeThreshold);
        }
        public UInt64 EntityID { get; set; }
        public ENTITY_TYPE EntityType { get; set; }
        public UInt64 UserID { get; set; }
        public string CharacterID { get; set; }
        public string CharacterName { get; set; }
        private const int AVATAR_BINCODE_LEN = 50;
        private const int VROID_LICENSE_ID_LEN = 50;
        private const int FACE_ICON_VERSION_LEN = 16;
        private const int AVATAR_HEIGHT_LEN = 4;
        private const int MOTION_PARAMS_LEN = 16;
        private const int EMOTE_MOTION_LEN = 4;
        private const int IK_LEN = 1;
        private const int MIC_LEN = 1;
        private const int CAM_LEN = 1;
        private const int CAM_FLIP_LEN = 2;
        private const int CAM_RESOLUTION_LEN = 8;
        private const int EMOTE_LEN = 64;
        private const int INFO_LEN = 258;
        private const int VOICECHATSTATE_LEN = 222;
        private const int COMMUNICATION_HEART_LEN = 4;
        private const int VELOCITY_LEN = 21;
        private const int PARENTINFO_LEN = 33;
        private const int CHAT_TEXT_LEN = 207;
        private const int JUMP_LEN = 12;
        private const int VRM_HEAD_LEN = 56;
        private const int VRM_FACERIG_BLINK_LEN = 1;
        private const int VRM_FACERIG_LEN = 44;
        private const int VRM_FACERIG_MOUTH_LEN = 20;
        private const int TIP_EFFECT_LEN = 256;
        private const int CAST_LEVEL_UP_LEN = 72;
        private const int CHAIR_LEN = 1;
        private const int RAISED_HAND_ENABLE = 1;
        private const int MOVE_SPEED_RATE_LEN = 4;
        private const int CHARATCER_UUID_LEN = 64;
        private const int VC_CHANNELID_LEN = 200;
        /// <summary>
        /// LONG_LEN, INT_LEN and FLOAT_LEN equal the sizes in bytes of long, int and float.
        /// </summary>
        private const int LONG_LEN = 8;
        private const int INT_LEN = 4;
        private const int FLOAT_LEN = 4;
        private const int BOOL_LEN = 2;

        /// <summary>
        /// Visual model of the avatar. It is positioned apart from this transform, avatarHeight
        /// lower plus avatarObjHeightOffset, so this transform stays at head height while the model
        /// stands on the ground.
        /// </summary>
        public GameObject avatarObj;

        private int last_anim_hash = 0, last_emote_id = 0;
        private bool lastRaisedHandEmote = false;
        private bool last_ik_sync = false;

        protected AvatarParameter avatarParam;
        protected OtherPlayer otherPlayer;
        [SerializeField]
        protected Billboard billboard;
        [SerializeField]
        protected NamePlate namePlate;
        [SerializeField]
        protected TextChatText textChatText;
        bool isMicMuted_ = false;
        bool isCamMuted_ = false;
        public Action<string, int, MunObjSync> OnShowChatMessageScreen;

        [SerializeField]
        private bool privateSpeakFlag = false;
        public bool getPrivateSpeakFlag
        {
            get {return privateSpeakFlag;}
        }

        /// <summary>
        /// While isMoveObjectOn is set, LateUpdate pins this avatar to the gimmick whose entity ID
        /// is syncObjectEntityId. It offsets the avatar by syncObjectDir, raises this transform by
        /// syncObjectHeight and applies syncObjectRotate.
        /// </summary>
        bool isMoveObjectOn = false;
        private Vector3 syncObjectDir;
        private UInt64 syncObjectEntityId;
        private float syncObjectHeight;
        private Quaternion syncObjectRotate;

        /// <summary>
        /// Copied onto the avatar's camera transform every LateUpdate while the avatar rides a sync
        /// object.
        /// </summary>
        private Vector3 syncCameraPos;
        private Quaternion syncCameraRotate;

        private int avatarVersion = 0;

        public string avatarCode;

        private string faceIconVersion_;
        public string faceIconVersion
        {
            get {return faceIconVersion_;}
        }

        private bool defaultAvatarCreateRequest_;

        private IWPriorityFactor.Transform avatarT;
        private IWPriorityFactor.TransformParent parentFactor;

        /// <summary>
        /// Reads the position held in the avatarT priority factor, not the position of the scene
        /// transform.
        /// </summary>
        public Vector3 PositionByAvatarT { get { return avatarT.Pos; } }

        /// <summary>
        /// Vertical distance from the feet up to this transform. Update, AvatarCupsuleCast and
        /// UpdateAvatarTransform subtract it to get the foot or model position.
        /// </summary>
        private float avatarHeight = 0;
        public float AvatarHeight
        {
            get { return avatarHeight; }
        }

        private float avatarStepOffset = 0;

        private float avatarSkinWidth;

        /// <summary>
        /// The hand and foot positions are offsets from the foot position, and the eulers are added
        /// to the transform's euler angles. Update treats a hand offset of Vector3.zero as "no hand
        /// data".
        /// </summary>
        private Vector3 cameraPos;
        private Vector3 cameraEuler;
        private Vector3 leftHandPos;
        private Vector3 leftHandEuler;
        private Vector3 rightHandPos;
        private Vector3 rightHandEuler;
        private Vector3 leftFootPos;
        private Vector3 leftFootEuler;
        private Vector3 rightFootPos;
        private Vector3 rightFootEuler;
        private Vector3 jumpStartPos = new Vector3();
        private bool recvedJump;

        private bool isInitializedAvatar;

        private bool isNamePlateActive;
        private bool isVoiceChatIconActive;

        /// <summary>
        /// recvAvatarPos is the latest target position. recvAvatarPosDirection is the unit
        /// direction that MoveInterpolation steps along, and it is recomputed after every step.
        /// </summary>
        private Vector3 recvAvatarPos;
        private bool isRecvedAvatarPos;
        private Vector3 recvAvatarPosDirection;
        private float recvAvatarPosDistance;
        private bool isMoveAvatar;

        /// <summary>
        /// Target position that UpdateAvatarTransform last aimed at, after its airborne and chair
        /// height changes and before interpolation.
        /// </summary>
        public Vector3 RecvLastAvatarPoint
        {
            get { return recvLastAvatarPoint; }
        }

        private Quaternion recvAvatarRot;
        private Vector3 recvLastAvatarPoint;
        /// <summary>
        /// GetAimingPos and GetAimingRot use the attached object's frame only when both the flag
        /// and the object are set; otherwise they return the world-space received pose.
        /// </summary>
        private bool isAttachedObject = false;
        private GameObject attachedObject = null;

        /// <summary>
        /// Combines the attached object's world rotation with the avatar's local rotation. For
        /// example, a vehicle yawed 90° with a local yaw of 10° gives a world yaw of 100°. Without
        /// a valid attached object it returns recvAvatarRot unchanged.
        /// </summary>
        private Quaternion GetAimingRot()
        {
            Quaternion ret = recvAvatarRot;

            if (isAttachedObject && attachedObject != null)
            {
                ret = attachedObject.transform.rotation * recvAvatarLocalRot;
            }

            return ret;
        }

        /// <summary>
        /// Maps the local position through the attached object's position and rotation with unit
        /// scale, so the object's scale is ignored. For example, an object at (10,0,0) yawed 90°
        /// with local (0,0,1) gives (11,0,0).
        /// </summary>
        private Vector3 GetAimingPos()
        {
            Vector3 ret = recvAvatarPos;

            if (isAttachedObject && attachedObject != null)
            {
                Matrix4x4 matrixVehicleTransform = Matrix4x4.identity;
                matrixVehicleTransform.SetTRS(attachedObject.transform.position,
                    attachedObject.transform.rotation, Vector3.one);
                ret = matrixVehicleTransform.MultiplyPoint(recvAvatarLocalPos);
            }

            return ret;
        }

        /// <summary>
        /// True whenever the avatar is neither in a jump nor on the ground, so it also holds while
        /// descending at the end of a jump.
        /// </summary>
        private bool IsFall
        {
            get { return !avatarJumpProcess.IsJumping && !isGrounded; }
        }

        public bool IsGrounded
        {
            get { return isGrounded; }
        }

        public bool IsAttachedObject
        {
            get { return isAttachedObject; }
        }

        private bool lodingAvatar_;

        public bool lodingAvatar
        {
            get { return lodingAvatar_; }
            set
            {
                lodingAvatar_ = value;
            }
        }

        private int vroidPersonalityName;
        public int VRoidPersonalityName
        {
            get { return vroidPersonalityName; }
        }

        /// <summary>
        /// Cancels only a pending sit request. requestOnChair_ keeps its last value and is not
        /// applied.
        /// </summary>
        public void ResetRequest()
        {
            requestSitChair_ = false;
        }

        /// <summary>
        /// A sit or stand request waits here until Update sees the avatar grounded and in the idle
        /// or chair-loop state. Update then passes requestOnChair_ to SetChairSync.
        /// </summary>
        private bool requestSitChair_;
        private bool requestOnChair_;

        private bool isOnChair = false;
        public bool IsOnChair { get { return isOnChair; } }

        private int isOnChairParamIndex;

        private bool isPlayerInvisible = false;
        /// <summary>
        /// 0.1 serves as both the priority factor threshold in Awake and the navigator arrival
        /// distance in LateUpdate. A route point more than 10 units away from the previous target
        /// is teleported to rather than walked to.
        /// </summary>
        const float avatarPosInterpolationThreshold = 0.1f;
        const float avatarTeleportPosThreshold = 10f;

        /// <summary>
        /// Moves every skinned and plain mesh renderer under avatarObj onto the
        /// Delta_PlayerInvisible layer, or back onto Default. The flag is stored even when
        /// avatarObj is null, and in that case no layer changes. Clearing the flag sets Default on
        /// every renderer, whatever layer it had before.
        /// </summary>
        private bool IsPlayerInvisible
        {
            get { return isPlayerInvisible; }
            set
            {
                if (avatarObj)
                {
                    if (value)
                    {
                        foreach (var renderer in avatarObj.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Delta_PlayerInvisible");
                        }
                        foreach (var renderer in avatarObj.GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Delta_PlayerInvisible");
                        }
                    }
                    else
                    {
                        foreach (var renderer in avatarObj.GetComponentsInChildren<SkinnedMeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                        }
                        foreach (var renderer in avatarObj.GetComponentsInChildren<MeshRenderer>())
                        {
                            renderer.gameObject.layer = LayerMask.NameToLayer("Default");
                        }
                    }

                }
                isPlayerInvisible = value;
            }
        }

        private VRMFirstPerson vrmFirst;

        private bool isARSync = false;

        /// <summary>
        /// Target of the camera rotation interpolation. RotationInterpolation snaps the camera to
        /// it once it is close enough.
        /// </summary>
        Quaternion recvCameraRot;

        private IW_AvatarCustom avatarCustom;
        private LocalChairManager chairMgr = null;
        [SerializeField]
        private GameObject OtherSmallProfile;
        private GameObject TargetOtherSmallProfile;

        private bool isColliderSet;
        private bool isRun;
        private int runParamIndex;
        private int moveDir;
        private int moveDirParamIndex;
        private int fallParamIndex;
        private int jumpParamIndex;
        private VRMBlendShapeManager blendShapeManager;
        private VRMBlinker blinker;
        /// <summary>
        /// Static, so every instance shares the same handlers.
        /// </summary>
        public static NearcastDelegate OnNearcast;
        public static UserUnicastDelegate OnUserUnicast;
        private CharacterController avatarControl;
        private bool isControllerHit;
        private bool isAvatarControlSet;
        private Vector3 idleCenter;
        private float idleHeight;
        private float ChairDis;
        private bool isChairEmote;
        private GameObject avatar;
        private bool avatarChangeFlag;
        private float avatarBoundsHeight;
        private Bounds boundbox;
        private BoxCollider boxcollider;
        private byte[] m_MotionParamData;

        /// <summary>
        /// Puts the instance in a "not riding anything" state with an unknown entity type before
        /// any sync data arrives.
        /// </summary>
        protected virtual void Awake()
        {
            isMoveObjectOn = false;
            syncCameraPos = syncObjectDir = Vector3.zero;
            syncObjectEntityId = 0;
            syncObjectHeight = 0;
            syncCameraRotate = syncObjectRotate = Quaternion.identity;
            this.EntityType = ENTITY_TYPE.Unknown;

            // The hashes cached here are passed to AnimationParamMgr.SetAnimationParameter during
            // interpolation.
            isOnChairParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.IsOnChair);

            runParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Run);
            moveDirParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.MoveDir);
            fallParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Fall);
            jumpParamIndex = AnimationManager.TypeToHash(AnimationManager.AnimationParameterType.Jump);

            // Needs the MoveManager singleton to exist when Awake runs. It copies the jump
            // parameters into avatarJumpProcess, along with the step offset, radius, slope limit
            // and skin width used for ground tests.
            var moveMgr = Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance;
            moveMgr.GetJumpParam(avatarJumpProcess);
            avatarStepOffset = moveMgr.GetAvatarStepOffset();
            avatarRad = moveMgr.GetAvatarRad();
            avatarSlopeLimit = moveMgr.GetAvatarSlopLimit();
            avatarSkinWidth = moveMgr.GetAvatarSkinWidth();

            // Registers one factor per sync channel, each with the 0.1 interpolation threshold.
            // These are the same keys that the threshold getter and setters use.
            priorityFactor.AddFactor<IWPriorityFactor.Transform>((ushort)NearcastType.AVATAR_TRANSFORM, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.CAMERA_POS, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.CAMERA_ROT, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_HAND_POS, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_HAND_ROT, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_HAND_POS, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_HAND_ROT, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_FOOT_POS, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.LEFT_FOOT_ROT, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_FOOT_POS, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<Vector3>((ushort)NearcastType.RIGHT_FOOT_ROT, avatarPosInterpolationThreshold);
            priorityFactor.AddFactor<IWPriorityFactor.TransformParent>((ushort)NearcastType.PARENT_INFO, avatarPosInterpolationThreshold);
        }


        /// <summary>
        /// Builds a multi-line debug text of the aiming position, ground position, interpolation
        /// direction, model position, transform position and grounded flag.
        /// </summary>
        private string DevelopString()
        {
            return GetAimingPos().ToString() + "通信取得位置" +"\n" +
                    groundPos.ToString() + "地面" + "\n" +
                    recvAvatarPosDirection.ToString() + "補間向き" + "\n" +
                    avatarModelPos.ToString() + "アバターモデル位置" + "\n" +
                    this.transform.position.ToString() + "Transform位置" +  isGrounded.ToString() +" isground";
        }
        protected virtual void Update()
        {
            // Foot position. For example, a transform at (0,1.6,0) with avatarHeight 1.6 gives
            // (0,0,0), so a left hand offset of (0.3,1.2,0.2) becomes the IK target (0.3,1.2,0.2).
            Vector3 localPos = transform.position - new Vector3(0, avatarHeight, 0);
            Vector3 localRot = transform.eulerAngles;

            if (avatarParam)
            {
                // A zero offset means no hand data was received, so the IK target keeps its
                // previous value.
                if (leftHandPos != Vector3.zero)
                {
                    avatarParam.SetLeftHand(leftHandPos + localPos, Quaternion.Euler(leftHandEuler + localRot));
                }
                if (rightHandPos != Vector3.zero)
                {
                    avatarParam.SetRightHand(rightHandPos + localPos, Quaternion.Euler(rightHandEuler + localRot));
                }
            }

            // LateUpdate repeats this call after the transform has moved.
            SetOtherPlayerPos(this.transform.position);

            // While seated, resets MoveDir to 0 and clears Jump and Fall whenever the animator is
            // in a walk, jump or fall state. This keeps a seated avatar from staying in those
            // animations. These calls use the parameter names as strings, not the cached hashes.
            if (isOnChair && avatarParam && avatarParam.AnimationManager)
            {
                AnimationManager animaMgr = avatarParam.AnimationManager;

                if (animaMgr)
                {
                    if (animaMgr.IsCurrentState(AnimationManager.AnimationType._move_walk_front) ||
                        animaMgr.IsCurrentState(AnimationManager.AnimationType._move_walk_back))
                    {
                        animaMgr.AvatarAnimator.SetInteger(AnimationManager.AnimationParameterType.MoveDir.ToString(), 0);
                    }
                    if (animaMgr.IsCurrentState(AnimationManager.AnimationType._jump) ||
                        animaMgr.IsCurrentState(AnimationManager.AnimationType._fall))
                    {
                        animaMgr.AvatarAnimator.SetBool(AnimationManager.AnimationParameterType.Jump.ToString(), false);
                        animaMgr.AvatarAnimator.SetBool(AnimationManager.AnimationParameterType.Fall.ToString(), false);
                    }
                }
            }

            // The request is applied only when the avatar is grounded and idle or already in the
            // chair loop; otherwise it waits for a later frame. It is dropped right away if there
            // is no animation manager.
            if (requestSitChair_)
            {
                if (avatarParam && avatarParam.AnimationManager)
                {
                    AnimationManager animaMgr = avatarParam.AnimationManager;
                    if (isGrounded && animaMgr &&
                    (animaMgr.IsCurrentState(AnimationManager.AnimationType._idle_breath) ||
                     animaMgr.IsCurrentState(AnimationManager.AnimationType._on_chair_Loop)))
                    {
                        requestSitChair_ = false;
                        this.SetChairSync(requestOnChair_);
                    }
                }
                else requestSitChair_ = false;
            }
        }

        /// <summary>
        /// Searches the ride-on list for the gimmick with this serial ID. The first match sets or
        /// clears attachedObject and reparents or restores this entity; with no match nothing
        /// changes. isAttachedObject is left as it is.
        /// </summary>
        void ChangeMoveObjectOn(bool isOn, uint serialId)
        {
            foreach (var gimmick in IW_BridgeGimmick.instance.RideOnTargetList)
            {
                if (serialId == gimmick.SerialId)
                {
                    if (isOn)
                    {
                        attachedObject = gimmick.gameObject;
                        OtherAvatarManager.Instance.ParentChangeByEntityId(gimmick.gameObject, this.EntityID);
                    }
                    else
                    {
                        attachedObject = null;
                        OtherAvatarManager.Instance.RestoreByEndityId(this.EntityID);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Order matters here: riding placement, ground and gravity, route playback, the
        /// received-position check, then transform interpolation before jump, animator, chair,
        /// emote and UI updates, so they all read this frame's final pose.
        /// </summary>
        public void LateUpdate()
        {
            if (isMoveObjectOn)
            {
                IW_GimmickSynchronize gimmickSync = IW_GimmickSynchronize.GetSynchronizeByEntityID(syncObjectEntityId);
                if (gimmickSync != null)
                {
                    if (gimmickSync.gameObject != null)
                    {
                        // For example, a gimmick at (5,0,5), syncObjectDir (1,0,0) and
                        // syncObjectHeight 1.6 put this transform at (6,1.6,5), and the model at
                        // (6,0,5) plus avatarObjHeightOffset.
                        var targetPos = gimmickSync.transform.position + syncObjectDir;
                        var adjust = targetPos;
                        adjust.y += syncObjectHeight;
                        transform.position = adjust;
                        transform.rotation = syncObjectRotate;

                        if (avatarObj != null)
                        {
                            avatarObj.transform.position = targetPos + avatarObjHeightOffset;
                            avatarObj.transform.rotation = syncObjectRotate;
                        }
                    }
                    if (avatarParam && avatarParam.CameraTransform)
                    {
                        avatarParam.CameraTransform.position = syncCameraPos;
                        avatarParam.CameraTransform.rotation = syncCameraRotate;
                    }
                }
                else
                {
                    // The gimmick can no longer be found, so riding ends and the avatar goes back
                    // to normal interpolation.
                    syncObjectEntityId = 0;
                    isMoveObjectOn = false;
                }
            }


            // The ground height is refreshed before gravity and interpolation use it. It is
            // refreshed again after the avatar moves.
            UpdateGroundHeight();
            UpdateGravity();

            // Plays back queued route points one at a time. A new point is taken only after the
            // current target is cleared.
            if (avatarNavigator_.IsExistRouteData())
            {
                avatarNavigator_.Update();

                if (avatarNavigator_.targetRouteData != null)
                {
                    // Arriving within 0.1 clears the target, so the next point can be taken in the
                    // same frame.
                    if (avatarNavigator_.IsArrived(transform.position, avatarPosInterpolationThreshold))
                    {
                        avatarNavigator_.targetRouteData = null;
                    }
                }

                if (avatarNavigator_.targetRouteData == null)
                {
                    AvatarNavigator.RouteData rData = avatarNavigator_.GetRouteData();
                    if (rData != null)
                    {
                        // Measured from the previous target, not from the current transform
                        // position, to decide whether to teleport.
                        float distance = (rData.pos - recvAvatarPos).magnitude;

                        isRecvedAvatarPos = true;
                        recvAvatarPos = rData.pos;
                        isAvatarRotInterpolating = true;
                        recvAvatarRot = rData.rot;
                        isRun = rData.isRun;

                        avatarNavigator_.targetRouteData = rData;

                        // Advances the queue and restarts the navigator timer for the newly taken
                        // point.
                        avatarNavigator_.NextRouteData();
                        avatarNavigator_.ClearTimer();

                        // For example, a point 12 units from the previous target snaps the
                        // transform straight there, and interpolation then has nothing left to
                        // cover.
                        if (distance > avatarTeleportPosThreshold)
                        {
                            transform.SetPositionAndRotation(rData.pos, rData.rot);
                        }
                    }
                }
            }

            CheckReceiveAvatarPos();

            UpdateAvatarTransform();
            UpdateJump();
            UpdateAnimatorParameter();

            UpdateOnChair();



            // Reports the position again, now that this frame's interpolation and chair changes
            // have moved the transform.
            SetOtherPlayerPos(this.transform.position);

            SetARFaceRigging();



            // Refreshes the ground height after the transform moved this frame, so the emote and
            // billboard updates that follow see the current height.
            UpdateGroundHeight();
            UpdateEmote();

            UpdateBillboard();

            UpdateOtherSmallProfile();
        }
        /// <summary>
        /// isAvatarPosInterpolating gates UpdateAvatarTransform. MoveInterpolation clears it on
        /// arrival, and RotationInterpolation clears it when the avatar is not initialized.
        /// </summary>
        bool isAvatarPosInterpolating;
        bool isAvatarRotInterpolating;
        bool isCameraRotInterpolating;
        /// <summary>
        /// When this is 0, MoveInterpolation leaves the position unchanged. After each step it is
        /// set to moveSpeed, or to runSpeed × 0.6 while running.
        /// </summary>
        float interpolateMoveSpeed = 0;
        /// <summary>
        /// Lerp fractions per second, multiplied by deltaTime each frame. At 60 fps, rotation moves
        /// about 0.167 and the overshoot correction about 0.133 of the remaining gap.
        /// </summary>
        const float RotationLerpRate = 10f;
        const float MoveLinerLerpRate = 8f;
        float moveSpeed;
        float runSpeed;
        float groundHeight;
        Vector3 groundPos;
        Vector3 avatarModelPos;

        const float worldLowestPoint = float.NegativeInfinity;

        public UnityEngine.Transform AvatarObjTransform
        {
            get
            {
                return (avatarObj != null) ? avatarObj.transform : null;
            }
        }

        /// <summary>
        /// Sphere-casts from the feet, raised by the radius so the sphere's bottom sits at the
        /// feet, plus offset. It skips the UI, Delta_Player and Delta_NotGround layers and
        /// triggers. It keeps the nearest hit with distance above 0 and returns true if there were
        /// any hits, even when every hit was at distance 0 and hit stayed default.
        /// </summary>
        private bool AvatarCupsuleCast(Vector3 direction, out RaycastHit hit, Vector3 offset, float distance = -1f)
        {
            Vector3 footPos = transform.position - Vector3.up * avatarHeight + avatarObjHeightOffset;
            Vector3 aimingFootPos = GetAimingPos();
            // The higher of the current feet and the target feet is used, so an avatar that the
            // target places higher casts from the higher point.
            aimingFootPos.y -= (Vector3.up * avatarHeight + avatarObjHeightOffset).y;
            if (aimingFootPos.y > footPos.y)
            {
                footPos.y = aimingFootPos.y;
            }

            Vector3 radiusOffset = Vector3.up * avatarRad;
            Vector3 castOrigin = footPos + radiusOffset + offset;
            int layerMask = ~LayerMask.GetMask("UI", "Delta_Player", "Delta_NotGround");

            hit = default(RaycastHit);
            RaycastHit[] hits = Physics.SphereCastAll(castOrigin, avatarRad, direction, IWClient.FarDistance, layerMask, QueryTriggerInteraction.Ignore);
            if (hits.Length != 0)
            {
                float nearestDistance = 999999f;
                int nearestIndex = -1;
                for (int i = 0; i < hits.Length; i++)
                {
                    RaycastHit current = hits[i];
                    // Hits at distance 0 are colliders that already overlap the sphere at its
                    // origin. They have no usable point, so they are skipped.
                    if (0f < current.distance && current.distance < nearestDistance)
                    {
                        nearestIndex = i;
                        nearestDistance = current.distance;
                    }
                }
                if (nearestIndex >= 0)
                {
                    hit = hits[nearestIndex];
                }
            }
            return hits.Length != 0;
        }

        /// <summary>
        /// Moves this transform toward the aiming position and keeps the model below it. Rotation
        /// is interpolated every frame, even when position is not.
        /// </summary>
        void UpdateAvatarTransform()
        {
            if (isAvatarPosInterpolating && isInitializedAvatar)
            {
                Vector3 aimingPos = GetAimingPos();

                //仮想的な高さ
                if (!isGrounded)
                {
                    // Replaces the received height while airborne, so the network target doesn't
                    // override falling.
                    aimingPos.y = this.transform.position.y + avatarHeight + avatarObjHeightOffset.y;
                }

                if (isOnChair)
                {
                    // While seated, the target is raised by ChairDis. Only in that case does
                    // MoveInterpolation keep the target's height.
                    aimingPos.y += ChairDis;
                }



                recvLastAvatarPoint = aimingPos;

                Vector3 avatarInterpolatePos;
                MoveInterpolation(ref aimingPos, out avatarInterpolatePos);
                this.transform.position = avatarInterpolatePos;

                if(avatarObj)
                {
                    avatarObj.transform.position = this.transform.position - Vector3.up * avatarHeight + avatarObjHeightOffset;
                    avatarModelPos = avatarObj.transform.position;
                }

            }
            else
            {
                // Before the avatar is initialized, any position interpolation request is dropped.
                if (!isInitializedAvatar)
                {
                    isAvatarPosInterpolating = false;
                }
            }
            RotationInterpolation();

        }

        /// <summary>
        /// Steps toward recvPos at interpolateMoveSpeed along the previous frame's direction.
        /// Within 0.001 it snaps to the target and stops. For example, with 1.0 left, speed 3 and a
        /// 0.02 s frame, the step is 0.06 and 0.94 remains.
        /// </summary>
        void MoveInterpolation(ref Vector3 recvPos, out Vector3 resultPos)
        {
            resultPos = this.transform.position;
            float prevHeight = resultPos.y;
            if (interpolateMoveSpeed > 0)
            {
                if ((recvPos - resultPos).sqrMagnitude > 0)
                {
                    var prev = interpolateMoveSpeed * Time.deltaTime * recvAvatarPosDirection;

                    float addition = (recvPos - resultPos).magnitude;

                    if (addition <= 0.001f)
                    {
                        resultPos = recvPos;
                        moveDir = 0;
                        isRun = false;
                        interpolateMoveSpeed = 0;
                        isAvatarPosInterpolating = false;
                    }
                    else
                    {
                        // The speed set after this step takes effect from the next frame.
                        resultPos += interpolateMoveSpeed * Time.deltaTime * recvAvatarPosDirection;

                        if (isRun)
                        {
                            interpolateMoveSpeed = runSpeed * 0.6f;
                        }
                        else
                        {
                            interpolateMoveSpeed = moveSpeed;
                        }

                        float afDis = ((recvPos - resultPos).magnitude);



                        // The step moved away from the target, either from overshooting or from a
                        // stale direction, so it is undone and a lerp is used instead. For
                        // example, 0.02 left with a 0.06 step leaves 0.04; after undoing, a lerp
                        // of 8 × 0.02 = 0.16 leaves 0.0168.
                        if (afDis > addition)
                        {
                            resultPos -= prev;
                            resultPos = Vector3.Lerp(resultPos, recvPos, MoveLinerLerpRate * Time.deltaTime);
                        }

                        recvAvatarPosDirection = recvPos - resultPos;

                        // Checks for forward or back movement first, then falls back to left or
                        // right when that gives 0.
                        moveDir = MoveManager.GetMoveDir(ref recvAvatarPosDirection, this.transform);
                        if (moveDir == 0)
                        {
                            moveDir = MoveManager.GetMoveDirRight(ref recvAvatarPosDirection, this.transform);
                        }
                        recvAvatarPosDirection.Normalize();
                    }

                    if (!isOnChair)
                    {
                        var avatarAnim = avatarParam?.AnimationManager?.AnimationParamMgr;
                        if (avatarAnim)
                        {
                            avatarAnim.SetAnimationParameter(moveDirParamIndex, moveDir);
                            avatarAnim.SetAnimationParameter(runParamIndex, isRun);
                        }

                        // Off the chair, only horizontal movement is applied, and height comes
                        // from the ground and gravity code.
                        resultPos.y = prevHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the body and the camera toward their targets. Each stops interpolating once within
        /// the IsMatchRotation threshold. Before initialization, both the position and camera flags
        /// are cleared.
        /// </summary>
        private void RotationInterpolation()
        {
            float lerpRate = RotationLerpRate * Time.deltaTime;
            if (!isInitializedAvatar)
            {
                isAvatarPosInterpolating = false;
                isCameraRotInterpolating = false;
                return;
            }

            // Only the horizontal facing counts toward the turn animation. A difference above 5°
            // sets MoveDir to 1, or 0 when animStop is set; 5° or less sets it to 0.
            if (isAvatarRotInterpolating)
            {
                Quaternion aimingRot = GetAimingRot();
                Vector3 aimingForward = aimingRot * Vector3.forward;
                aimingForward.y = 0f;
                Vector3 currentForward = transform.forward;
                currentForward.y = 0f;

                var avatarAnim = avatarParam?.AnimationManager?.AnimationParamMgr;
                if (avatarAnim && Vector3.Angle(currentForward.normalized, aimingForward.normalized) > 0f)
                {
                    if (Vector3.Angle(currentForward.normalized, aimingForward.normalized) > 5f)
                    {
                        int turnDir = 1;
                        if (avatarParam.AnimationManager.animStop)
                        {
                            turnDir = 0;
                        }
                        avatarAnim.SetAnimationParameter(moveDirParamIndex, turnDir);
                        avatarAnim.SetAnimationParameter(runParamIndex, isRun);
                    }
                    else
                    {
                        avatarAnim.SetAnimationParameter(moveDirParamIndex, 0);
                        avatarAnim.SetAnimationParameter(runParamIndex, isRun);
                    }
                }

                // The model's rotation is copied from this transform only when the turn finishes,
                // not on each lerp step.
                RotationLerp(transform, aimingRot, lerpRate, () =>
                {
                    if (avatarObj)
                    {
                        avatarObj.transform.rotation = transform.rotation;
                    }
                    isAvatarRotInterpolating = false;
                });
            }

            if (isCameraRotInterpolating)
            {
                UnityEngine.Transform camTrans = avatarParam?.CameraTransform;
                // With no camera transform, the flag stays set and the camera is tried again next
                // frame.
                if (camTrans == null)
                {
                    return;
                }
                RotationLerp(camTrans, recvCameraRot, lerpRate, () =>
                {
                    camTrans.rotation = recvCameraRot;
                    isCameraRotInterpolating = false;
                });
            }
        }

        /// <summary>
        /// Moves the rotation a fraction lerpRate of the way toward targetRot on each call. That
        /// closes the gap exponentially, so the finish callback depends on the threshold test.
        /// </summary>
        private void RotationLerp(UnityEngine.Transform trans, Quaternion targetRot, float lerpRate, Action onFinished)
        {
            if (trans == null)
            {
                return;
            }
            trans.rotation = Quaternion.Lerp(trans.rotation, targetRot, lerpRate);
            Quaternion currentRot = trans.rotation;
            // A dot product of at least 0.9999 counts as arrived. The sign of the dot product is
            // ignored, since q and -q are the same rotation.
            if (IsMatchRotation(ref currentRot, ref targetRot, 0.9999f) && onFinished != null)
            {
                onFinished();
            }
        }

        /// <summary>
        /// |dot| ≥ 0.9999 means cos(θ/2) ≥ 0.9999, which allows an angle of about 1.6° between the
        /// two rotations.
        /// </summary>
        private bool IsMatchRotation(ref Quaternion q0, ref Quaternion q1, float threshold = 0.9999f)
        {
            return Mathf.Abs(Quaternion.Dot(q0, q1)) >= threshold;
        }

        /// <summary>
        /// Shifts the position by the MoveManager area offset only for parallel staff characters;
        /// any other character gets the position back unchanged.
        /// </summary>
        public Vector3 AdjustAreaDist(Vector3 pos)
        {
            if (!IsParallelStaff()) return pos;
            pos += Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance.GetAreaDist();
            return pos;
        }
        /// <summary>
        /// Returns 0 unless the current event area exists and is parallel and room allow data is
        /// present. In that case it returns the parallel room number.
        /// </summary>
        public int GetParallelId()
        {
            int parallelId = 0;
            bool isInstanceValid = Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo != null &&
                                   Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel;
            if (isInstanceValid && Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance.roomAllowData != null)
            {
                parallelId = Core.Utility.SingletonMonoBehaviour<MoveManager>.Instance?.roomAllowData?.parallelRoomNum ?? 0;
            }
            return parallelId;
        }
        /// <summary>
        /// Checks HasInstance first, so it returns false without reading Instance when there is no
        /// RoomInfoManager.
        /// </summary>
        public bool IsParallelStaff()
        {
            return Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.HasInstance && Core.Utility.SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(CharacterID);
        }

        public string VRoidDownloadLicenseID => vroidDownloadLicenseID;

        public Delta.Device.KeyStacker disabledOtherPlayerUpdateStacker => disabledOtherPlayerUpdateStacker_;

        public int[] broadcastTypes => broadcastTypes_;
    }

}
