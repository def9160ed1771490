/*
 * Drives the local player's avatar. avatarPos is the body with a CharacterController, movePos is
 * the point it heads for, and the avatar model sits under avatarPos. MoveSimulateObjInstance must
 * run first, because it creates both helper objects and the controller. SetLocalModel then places
 * the model under avatarPos and measures its height and bounds. Each Update either steps the body
 * toward movePos or applies gravity, then checks respawn and runs the jump, emote, book and voice
 * updates. After that it sends position and IK to NetworkPlayerManager and animation parameters to
 * UserInfoManager. LateUpdate tracks a moving parent object, counts down the frames after a warp,
 * pins a seated avatar to its chair and detects the return to standing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Gimmick.Avatar;

using Delta.Avatar.Emote;
using Delta.Avatar.Animation;
using Delta.Avatar;
using Delta.Avatar.Default;
using Delta.Core.Utility;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using Delta.Network.RealTime;
using Delta.Network.Master;
using Delta.Cinemachine;

using Delta.Core;
using Delta.Network.Container;

using Delta.Ui.World;
using Delta.Network;
using Delta.Ui.GameMenu;

namespace Delta.Device
{
	/**
	 * @brief 移動マネージャー
	 */
	public class MoveManager : SingletonMonoBehaviour<MoveManager>
	{
		/// <summary>
		/// Callback that receives the avatar position and an optional rotation. The per-frame and
		/// navigation calls pass null for the rotation; the Transform and Euler warps pass the new
		/// rotation.
		/// </summary>
		public delegate void moveUpdateCallBack(Vector3 pos, Quaternion? rot = null);
		/// <summary>
		/// Name of the layer that MoveSimulateObjInstance gives to avatarPos. It is also the layer
		/// whose collisions with layerNameToIgnoreAvatar are switched off.
		/// </summary>
		[SerializeField] string avatarLayer = "UI";
		public float mouseSpeed = 0.1f;
		/// <summary>
		/// Starts from MOVE_SPEED, read when the component is constructed. MoveSpeedRate later
		/// rebuilds it from MOVE_SPEED times the rate.
		/// </summary>
		public float moveSpeed_ = MOVE_SPEED;
		public float runSpeed = RUN_SPEED;
		/// <summary>
		/// Holds the jump state. IsJumping reads it, Jump starts it, JumpUpdate advances it each
		/// frame and ResetAnimation stops it.
		/// </summary>
		[SerializeField] AvatarJumpProcess avatarJumpProcess = new AvatarJumpProcess();
		
		public bool IsJumpable { get; set; } = true;	// ジャンプ可能フラグ

		/// <summary>
		/// Navigation target. SetMoveNavi moves avatarPos toward it, while warps and
		/// SetAvatarPosMove move both objects together so that no distance is left to walk.
		/// </summary>
		[SerializeField] private GameObject movePos;
		[SerializeField] private GameObject avatarPos;
		/// <summary>
		/// When true, Update calls SetMoveNavi instead of UpdateGravity. SetTarget sets it.
		/// JumpAvter clears it, and SetMoveNavi clears it once a completion callback has been
		/// invoked.
		/// </summary>
		[SerializeField] private bool move;
		/// <summary>
		/// For each name here, collisions between the avatarPos layer and that layer are disabled
		/// through Physics.IgnoreLayerCollision, which is a global physics setting rather than a
		/// per-object one.
		/// </summary>
		[SerializeField] private string[] layerNameToIgnoreAvatar;

		/// <summary>
		/// Seconds the voice emote stays suppressed after moving. It is also the default duration
		/// for VoiceChatEmoteStop.
		/// </summary>
		[SerializeField] float MotionEndTime = 2f;

		public bool enabledRote = true;

		private float offsetCameraPosRate = default;
        /// <summary>
        /// Every set calls MoveController.SetCameraAvatarCustom, even when the value is unchanged.
        /// SetOnChair writes this on each call.
        /// </summary>
        public float CameraOffset
		{
			get { return offsetCameraPosRate; } set { offsetCameraPosRate = value; SingletonMonoBehaviour<MoveController>.Instance.SetCameraAvatarCustom();}
		}

		private float moveSpeedRate = 1f;
		/// <summary>
		/// Last warp position and rotation. OnChairUpdate uses them as the anchor for placing a
		/// seated avatar.
		/// </summary>
		private Vector3 lastWarpPos;
		private Quaternion lastWarpRot;

		/// <summary>
		/// The current avatar model. SetLocalModel destroys the previous one before storing the new
		/// one, and DestroyAvatar clears it.
		/// </summary>
		public GameObject oldObj;
		/// <summary>
		/// Frame countdown set to 5 by every warp and decremented once per LateUpdate, so it stays
		/// nonzero for five frames after a warp.
		/// </summary>
		private int nowWarping;
		/// <summary>
		/// Nonzero while the avatar is attached to a moving object. Update then sends the
		/// local-mode position tagged with this id every frame.
		/// </summary>
		private uint parentAttachId_ = 0;

		/// <summary>
		/// Set by the warps so that the next SetStandardPos call in Update passes true. It is
		/// cleared right after that call.
		/// </summary>
		bool isNextBroadcast = false;
        public int NowWarping
		{
			get { return nowWarping; }
		}

		public GameObject Avatar
		{
			get { return oldObj; }
		}

		public void DestroyAvatar()
		{
			if (oldObj != null)
			{
				Object.Destroy(oldObj);
				oldObj = null;
			}
		}

		public bool moveAnimForced;

		/// <summary>
		/// Reads the "MoveDir" integer from the avatar's Animator, finding and caching the Animator
		/// on first use. Returns 0 when there is no avatar or no Animator.
		/// </summary>
		public int GetMoveDir()
		{
			int dirId = 0;
			if (avatarAnimator == null && Avatar != null)
			{
				avatarAnimator = Avatar?.GetComponent<Animator>();
			}
			if (avatarAnimator != null)
			{
				dirId = avatarAnimator?.GetInteger("MoveDir") ?? 0;
			}
			return dirId;
		}

		private Animator avatarAnimator = default;
		/// <summary>
		/// Base walking speed: 6 by default and 3 for the Gvc and Pike projects. It is evaluated
		/// again on every read, so it follows the current AppConfig.projectId.
		/// </summary>
		public static float MOVE_SPEED
		{
			get
			{
				var movespeed = 6.0f;
				if(AppConfig.projectId == AppConfig.ProjectId.Gvc)
				{
					movespeed = 3.0f;
				}
				else if(AppConfig.projectId == AppConfig.ProjectId.Pike)
				{
					movespeed = 3.0f;
				}
				return movespeed;
			}
		}
		public static readonly float RUN_SPEED = 10.0f;
		public static readonly float DEFAULT_HEIGHT = 1.5f;
		/// <summary>
		/// Minimum movement length that counts as moving. It is computed once at type
		/// initialisation, for example 6 × 0.1 × 0.005 = 0.003, or 0.0015 when MOVE_SPEED is 3.
		/// GetMoveDir and IsMoving treat any shorter vector as standing still.
		/// </summary>
		public static readonly float MOVE_ANIMATION_RESTRICTION = MOVE_SPEED * 0.1f * 0.005f;

		public float moveSpeed { set { moveSpeed_ = value; } get { return moveSpeed_; } }
		public float MoveSpeedRate
		{
			// Rebuilds both speeds from the base constants rather than from their current values.
			// For example, a rate of 0.5 on the default project gives walk 3 and run 5. The change
			// flag makes Update send the rate to the network once.
			set { moveSpeedRate = value; moveSpeed = MOVE_SPEED * moveSpeedRate; runSpeed = RUN_SPEED * moveSpeedRate; onChangeMoveSpeed = true; }
			get { return moveSpeedRate; }
		}
		private bool onChangeMoveSpeed = false;

		private float totalFallTime = 0.0f;
		private float motioncounttime = 0f;
		
		private EmoteData[] voiceData;


		/// <summary>
		/// Holds the parent that the networked self avatar is restored to when SetParentObject
		/// detaches it.
		/// </summary>
		public Transform SelfAvatarParent;
		public bool IsJumping { get { return avatarJumpProcess.IsJumping; } }
		private bool onChair = false;
		private float chairOffsetY = 0;
		private float chairOffsetSit = 0;
		private bool isChairSet;
		public bool IsRun { get; set; }

		public bool IsSpeak { get; set; }
		public bool IsEmote { get; set; }
		private bool IsChairEmote { get; set; }
		public bool IsPose { get; set; }
		public bool IsTeleport { get; set; }
		public bool IsSetParent { get; set; }
		public bool AvaterActive { get; set; } = true;
		/// <summary>
		/// Child indexes of the avatar that were active when AvatarShowUpdate hid it. Only these
		/// are reactivated when it is shown again.
		/// </summary>
		private List<int> activeList = new List<int>();
		public bool IsStanding { get { return isStanding; } }
		/// <summary>
		/// Becomes false when sitting. Only LateUpdate and ResetAnimation set it back to true;
		/// LateUpdate does so when the animator is back in idle and the avatar is off the chair.
		/// </summary>
		private bool isStanding = true;
		public bool OnChair
		{
			get
			{
				return onChair;
			}
			// Notifies NetworkPlayerManager only when the value actually changes. Sitting clears
			// isStanding, but standing up leaves it for LateUpdate to restore.
			set
			{
				if (onChair != value)
				{
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetOnChairFlag(value);
				}
				onChair = value;
				if (onChair) isStanding = false;
			}
		}
		/// <summary>
		/// True whenever the body is not grounded and no jump is running. Without a
		/// CharacterController GetAvatarIsGround returns false, so this reads true unless a jump is
		/// in progress.
		/// </summary>
		public bool IsFalling { get { return GetAvatarIsGround() == false && !IsJumping; } }
		CharacterController avatarControl;

		bool isGravityEnable = true;
		AvatarGravityProcess avatarGravityProcess = new AvatarGravityProcess();
		public bool GetAvatarIsGround()
		{
			if (avatarControl == null) return false;
			return avatarControl.isGrounded;
		}
		/// <summary>
		/// These getters return fixed fallbacks when no CharacterController exists yet: step offset
		/// 0, radius 0, slope limit 45 and skin width 0.01.
		/// </summary>
		public float GetAvatarStepOffset()
		{
			if (avatarControl == null) return 0;
			return avatarControl.stepOffset;
		}
		public float GetAvatarRad()
		{
			if (avatarControl == null) return 0;
			return avatarControl.radius;
		}
		public float GetAvatarSlopLimit()
		{
			if (avatarControl == null) return 45;
			return avatarControl.slopeLimit;
		}
		public float GetAvatarSkinWidth()
		{
			if (avatarControl == null) return 0.01f;
			return avatarControl.skinWidth;
		}
		/// <summary>
		/// Gates only UpdateGravity. SetMoveNavi applies gravity through avatarGravityProcess
		/// directly, unless moveAnimForced is set.
		/// </summary>
		public void SetGravityUpdate(bool flag)
		{
			isGravityEnable = flag;
		}
		/// <summary>
		/// respawnFallDeistance is a negative limit on the accumulated downward movement while
		/// airborne. respawnWorldPoint is an absolute height; dropping below either one triggers
		/// ResSpwan.
		/// </summary>
		public float respawnFallDeistance = -50;
		public float respawnWorldPoint = -100;
        public string NextSpawnTarget { get; set; }
		float respawnFallSave = 0;

        /// <summary>
        /// Invoked after movement steps and warps. SetTarget replaces it, even with null, and when
        /// it is set SetMoveNavi ends navigation after a single step.
        /// </summary>
        moveUpdateCallBack moveConplete;
		public void SetMoveConpleteCallBack(moveUpdateCallBack callBack)
		{
			this.moveConplete = callBack;
		}

        public delegate void updateAvatarHeight();
		updateAvatarHeight onUpdateAvatarHeight;
		public void SetOnUpdateAvatarHeight(updateAvatarHeight callBack)
		{
			onUpdateAvatarHeight = callBack;
		}


        /// <summary>
        /// Last head rotation captured outside CaldatraPhoto mode. While that mode is active it is
        /// written back so that the head direction stays fixed.
        /// </summary>
        Quaternion pikeQuaternion;
		public Transform HeadObj { get; set; }
		public Transform LHandObj { get; set; }
		public Transform RHandObj { get; set; }
		public Transform LFootObj { get; set; }
		public Transform RFootObj { get; set; }
		public bool IKSync { get; set; }
		public bool VRMSync { get; set; }
        
		/// <summary>
		/// Reset to zero at the start of each Update and filled only by SetMoveNavi. The direction
		/// classification and the emote and voice checks therefore see only this frame's navigation
		/// step.
		/// </summary>
		Vector3 moveVetor = Vector3.zero;
        public Vector3 moveVector => moveVetor;

		int moveDir = 0;
		public int MoveDir {
			get { return moveDir; }
		}

		/// <summary>
		/// Avatar bounds computed by SetLocalModel. boundSize becomes the controller height while a
		/// jump runs.
		/// </summary>
		Bounds Bound;
		float boundSize = 0f;

		[SerializeField] Delta.Avatar.Animation.AnimationParameter moveDirParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter jumpParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter fallParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter runParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter isOnChairParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter emoteParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter loopEmoteParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter voiceEmoteParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter isPoseParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter buyItemParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter readingParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter handWeightParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter handParam;
		[SerializeField] Delta.Avatar.Animation.AnimationParameter vrVoice;
		
		public GameObject AvatarPosObject
		{
			get { return avatarPos; }
		}
		public Transform AvatarPosTransform
		{
			get
			{
				if (avatarPos == null) return null;
				return this.avatarPos.transform;
			}
		}

		/**
		* @brief 移動先のオブジェクト
		*/
		public Transform MovePos
		{
			get
			{
				return this.movePos.transform;
			}
		}

		/**
		 * @brief アバター高さ
		 */
		public float Height
		{
			get { return height_; }
		}
		public float NetworkHeight
        {
			get { return networkHeight_; }
			set { networkHeight_ = value; }
        }
		float height_ = DEFAULT_HEIGHT;
		float networkHeight_ = DEFAULT_HEIGHT;
		/// <summary>
		/// Local and network heights always change together here. NetworkHeight can be overwritten
		/// separately through its setter.
		/// </summary>
		void SetHeight(float height)
		{
			height_ = networkHeight_ = height;
		}

		private bool IsControllerHit { get; set; }

		/// <summary>
		/// Scales saved so that detaching from a parent can restore avatarPos, MoveController and
		/// the self avatar.
		/// </summary>
		Vector3 avatarDefaultScale_ = Vector3.zero;
		Vector3 mainPcDefaultScale_ = Vector3.zero;
		Vector3 munObjDefaultScale_ = Vector3.zero;
		public bool playerMoveEnabled = true;
		
		public Delta.Avatar.Animation.AnimationParameter MoveDirParam { get { return moveDirParam; } }
		public Delta.Avatar.Animation.AnimationParameter JumpParam { get { return jumpParam; } }
		public Delta.Avatar.Animation.AnimationParameter FallParam { get { return fallParam; } }
		public Delta.Avatar.Animation.AnimationParameter RunParam { get { return runParam; } }
		public Delta.Avatar.Animation.AnimationParameter IsOnChairParam { get { return isOnChairParam; } }
		public Delta.Avatar.Animation.AnimationParameter EmoteParam { get { return emoteParam; } }
		public Delta.Avatar.Animation.AnimationParameter LoopEmoteParam { get { return loopEmoteParam; } }
		public Delta.Avatar.Animation.AnimationParameter VoiceEmoteParam { get { return voiceEmoteParam; } }
		public Delta.Avatar.Animation.AnimationParameter IsPoseParam { get { return isPoseParam; } }
		public Delta.Avatar.Animation.AnimationParameter BuyItemParam { get { return buyItemParam; } }
		public Delta.Avatar.Animation.AnimationParameter ReadingParam { get { return readingParam; } }
		public Delta.Avatar.Animation.AnimationParameter HandWeightParam { get { return handWeightParam; } }
		public Delta.Avatar.Animation.AnimationParameter HandParam { get { return handParam; } }
		public Delta.Avatar.Animation.AnimationParameter VRVoice { get { return vrVoice; } }

		public int LatsMoveDir { get { return lastMoveDir; } }
		/// <summary>
		/// Parent tracking: LateUpdate turns the parent's position change into a horizontal offset
		/// per frame, and SetMoveNavi adds it to movement.
		/// </summary>
		Vector3 prevAvatarPosParentPos_ = Vector3.zero;
		Vector3 avatarPosParentOffset_ = Vector3.zero;
		GameObject avatarPosParentObj_ = default;
		GameObject tmpAvatarPosParentObj_ = default;
		public GameObject GetAvatarPosParentObj()
        {
			return avatarPosParentObj_;
        }

		int lastMoveDir = 0;

		HandControllerBase handControllder_ = default;
		private RoomAllowData roomAllowData_;
		public RoomAllowData roomAllowData
		{
			get { return roomAllowData_; }
			set { roomAllowData_ = value; }
		}

		/// <summary>
		/// Looks up a HandControllerBase in the children once and caches it. It returns without
		/// effect when none exists.
		/// </summary>
		public void SetHousingMode(bool isOn)
		{
			if (handControllder_ == null && (handControllder_ = GetComponentInChildren<HandControllerBase>()) == null)
				return;
			handControllder_.SetHousingMode();
		}

		[Header("TPSカメラのリスト")]
		[SerializeField] private TPSCamera[] tpsCameraList;
#region プロパティ
		/// <summary>
		/// Returns an empty string when avatarPos has not been created.
		/// </summary>
		public string GetAvatorPosName()
		{
			if(avatarPos == null) return "";
			return avatarPos.name;
		}

		/**
		 * 移動の座標オブジェクトが移動できる
		 */
		public void SetAvatarPosMove(Vector3 v_)
		{
			if(avatarPos != null){
				movePos.transform.position = movePos.transform.position + v_;
				avatarPos.transform.position = avatarPos.transform.position + v_;
				if(moveConplete!=null){
					moveConplete.Invoke(avatarPos.transform.position, null);
				}

				if(this.HeadObj != null && SingletonMonoBehaviour<NetworkPlayerManager>.Instance != null){
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardPos(avatarPos.transform,NetworkHeight,MunObjSync.MoveType.Walk,SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform);
				}
			}
		}

		/// <summary>
		/// Copies this avatar's jump height and time into another jump process.
		/// </summary>
		public void GetJumpParam(AvatarJumpProcess otherJumpProcess)
		{
			otherJumpProcess.SetJumpParams(avatarJumpProcess.jumpHeight, avatarJumpProcess.jumpTime);
		}

		/// <summary>
		/// Checks run in order: area permission, the jumpable and forced-animation flags, then
		/// whether a jump is already running or the body is not grounded, then whether the avatar
		/// is standing. Only after all of them does it start the jump from the current height and
		/// send it.
		/// </summary>
		public void Jump()
		{
			bool canJump = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true;

            if (!IsJumpable || moveAnimForced || !canJump)
            {
                return;
            }
            if (avatarJumpProcess.IsJumping || !GetAvatarIsGround()) return;

			if (!isStanding)
			{
				// 座っている場合
				return;
			}

            Vector3 moveposit = AvatarPosTransform.position;
			avatarJumpProcess.Jump(moveposit.y);

            SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetJumpInfo(moveposit);
		}
#endregion
		/**
		 * @init
		 */
		IEnumerator Start()
		{
			DontDestroyOnLoad(this);

			// Waitはちょっと汚い気がするけど…
			yield return new WaitForSeconds(1.0f);

			Initialize();
		}
		public void Initialize()
		{
			VRMSync = false;
			// 再生成するときのPrefabが参照してしまった場合の対策
			if(moveDirParam != null) moveDirParam.Sync = false;
			SingletonMonoBehaviour<MoveController>.Instance.Initialize();

			// Saved scale of this object. SetParentObject later applies it to MoveController when
			// detaching.
			this.mainPcDefaultScale_ = transform.localScale;

			if(SingletonMonoBehaviour<DeviceTypeManager>.HasInstance)
			{
			    // Collects every TPSCamera under DeviceTypeManager, inactive ones included, for
			    // TPSCameraMoveStop.
			    tpsCameraList = SingletonMonoBehaviour<DeviceTypeManager>.Instance.transform.GetComponentsInChildren<TPSCamera>(true);
			}
			else
			{
				tpsCameraList = null;
			}
		}

		/// <summary>
		/// Clears voiceData before reloading it. If the emote master is not loaded, or the project
		/// is not one of the four listed, it stays null, which makes VoiceUpdate return early.
		/// </summary>
		public void GetVoiceData()
		{
			voiceData= null;

			if (!SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<EmoteMaster>().IsLoaded) return;

			// Emoteタイプの取得
			if(AppConfig.projectId == AppConfig.ProjectId.Delta)		// StandardWorld
			{
				voiceData =  Delta.Avatar.Emote.EmoteMasterData.Load(EmoteMasterData.DataType.Voice);
			}
			else if(AppConfig.projectId == AppConfig.ProjectId.Life)	// ＬＩＦＥ
			{
				voiceData = Delta.Avatar.Emote.EmoteMasterData.Load(EmoteMasterData.DataType.Voice);
			}
			else if(AppConfig.projectId == AppConfig.ProjectId.Chemistry)	// 化学
			{
				voiceData = Delta.Avatar.Emote.EmoteMasterData.Load(EmoteMasterData.DataType.Voice);
			}
			else if(AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				voiceData = Delta.Avatar.Emote.EmoteMasterData.Load(EmoteMasterData.DataType.PikeVoice);
			}

		}

		/// <summary>
		/// Creates the target and body objects only if they are missing, so repeated calls reuse
		/// what exists.
		/// </summary>
		public void MoveSimulateObjInstance()
		{
			if (movePos == null)
			{
				movePos = new GameObject();
				movePos.name = "MovePos";
			}
			if (avatarPos == null)
			{
				// Loads the body prefab from Resources. The 'as' cast yields null if the load
				// fails, which the check below reports.
				avatarPos = Instantiate(Resources.Load("Prefab/Device/Avatar/AvatarPos")) as GameObject;
				// 移動オブジェクトのスケール値を保持しておく
				this.avatarDefaultScale_ = AvatarPosObject.transform.localScale;
			}

			if (avatarPos == null)
			{
				Debug.LogError("移動のオブジェクト生成に失敗しています");
				return;
			}
			avatarControl = avatarPos.GetComponent<CharacterController>();
			if (avatarControl == null)
			{
				avatarControl = avatarPos.AddComponent<CharacterController>();
				// Default capsule for a prefab without a controller. The centre is raised by half
				// the height minus the skin width; with Unity's default skin of 0.08 the centre y
				// is 0.42 and the capsule bottom sits 0.08 below the pivot.
				avatarControl.height = 1.0f;
				avatarControl.center = new Vector3(0.0f, avatarControl.height / 2.0f - avatarControl.skinWidth, 0.0f);
				avatarControl.radius = 0.1f;
			}
			avatarPos.gameObject.layer = LayerMask.NameToLayer(avatarLayer);

			if (layerNameToIgnoreAvatar != null)
			{
				for (int i = 0; i < layerNameToIgnoreAvatar.Length; i++)
				{
					Physics.IgnoreLayerCollision(avatarPos.layer, LayerMask.NameToLayer(layerNameToIgnoreAvatar[i]));
				}
			}

			// The rigidbody is kinematic and ignores gravity, so physics never moves the body.
			// Motion comes only from the CharacterController and from direct transform writes.
			Rigidbody rigidbody = avatarPos.GetComponent<Rigidbody>();
			if (!rigidbody) rigidbody = avatarPos.AddComponent<Rigidbody>();
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
			SingletonMonoBehaviour<MoveController>.Instance.MoveSimulateObjInstance();
		}

		public bool IsMoving()
		{
			if (moveVetor.magnitude < MOVE_ANIMATION_RESTRICTION) return false;
			return true;
		}

		/// <summary>
		/// Classifies movement against the avatar's forward direction using the dot product with
		/// the normalised move. Above 0.2 gives 1 (forward), below -0.8 gives -1 (backward),
		/// otherwise 0. For example, a 45° diagonal gives 0.707, so 1; pure sideways gives 0; 150°
		/// backward gives -0.866, so -1.
		/// </summary>
		public static int GetMoveDir(ref Vector3 moveVec, Transform avatarTrans)
		{
			if (avatarTrans == null) return 0;
			//アニメーションイベントが無いので動きを見て前後や後退を判定
			if (moveVec.magnitude < MOVE_ANIMATION_RESTRICTION) return 0;
			float d = Vector3.Dot(avatarTrans.forward, moveVec.normalized);
			if (d > 0.2f) return 1;
			if (d < -0.8f) return -1;
			return 0;
		}
		/// <summary>
		/// Same test against the right vector, but both sides return 1. Right needs a dot above 0.2
		/// and left needs one below -0.8; for example, 0.5 gives 1 while -0.5 gives 0.
		/// </summary>
		public static int GetMoveDirRight(ref Vector3 moveVec, Transform avatarTrans)
		{
			if (avatarTrans == null) return 0;
			//アニメーションイベントが無いので動きを見て前後や後退を判定
			if (moveVec.magnitude < MOVE_ANIMATION_RESTRICTION) return 0;
			float d = Vector3.Dot(avatarTrans.right, moveVec.normalized);
			if (d > 0.2f) return 1;
			if (d < -0.8f) return 1;
			return 0;
		}

		/// <summary>
		/// A nonzero id attaches the avatar to parentObj; an id of 0 detaches it. With a nonzero id
		/// and a null parent, only the two fields change.
		/// </summary>
		public void SetParentObject(GameObject parentObj, uint serialId = 0)
		{
			avatarPosParentObj_ = parentObj;
			parentAttachId_ = serialId;

			if (parentAttachId_ != 0)
			{
				if (parentObj != null)
				{
					// Intermediate child whose local scale cancels the parent's scale, so the
					// avatar keeps world scale 1 under a scaled parent.
					var scaleAbsorber = new GameObject("Normerel_ScaleAbsorber");
					scaleAbsorber.transform.parent = parentObj.transform;
					scaleAbsorber.transform.localPosition = Vector3.zero;
					scaleAbsorber.transform.localRotation = Quaternion.identity;
					scaleAbsorber.transform.localScale = ScaleControll(scaleAbsorber.transform, Vector3.one);

					AvatarPosObject.transform.parent = scaleAbsorber.transform;
					SingletonMonoBehaviour<MoveController>.Instance.transform.parent = scaleAbsorber.transform;

					// 中間オブジェクト生成

					// とりあえずザックリと
					if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.parent == null)
					{
						SelfAvatarParent = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.parent;
					}
					// Saves the self avatar's scale before reparenting it, so the detach path can
					// restore it.
					if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.parent != AvatarPosObject.transform)
					{
						munObjDefaultScale_ = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.localScale;
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.parent = AvatarPosObject.transform;
					}
					IsSetParent = true;

					// Re-selecting the current TPS view re-applies the camera setup for the new
					// hierarchy.
					if (CameraModeManager.GetCurrentCameraModeInstance() is NormalCameraMode normalCamerMode)
					{
						if (normalCamerMode.ViewType == CameraViewType.Tps)
						{
							// TPSカメラなのでカメラに変更を入れる
							normalCamerMode.ChangeViewType(CameraViewType.Tps);
						}
					}
					var animationManager = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
					if (animationManager != null)
					{
						// 座標取得を変更する
						animationManager.SetAnimatorUpdateMode(AnimatorUpdateMode.AnimatePhysics, true);
					}

					// Baseline for the offset that LateUpdate computes on the next frame.
					prevAvatarPosParentPos_ = avatarPosParentObj_.transform.position;						
					avatarPosParentOffset_ = Vector3.zero;

					return;
				}
			}
			else
			{
				// Detach path: puts MoveController back under DeviceTypeManager, returns the self
				// avatar to its saved parent and scale, and moves avatarPos to the scene root with
				// its saved scale.
				var prevParent = AvatarPosObject.transform.parent;
				SingletonMonoBehaviour<MoveController>.Instance.transform.parent = SingletonMonoBehaviour<DeviceTypeManager>.Instance.transform;
				if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar != null)
				{
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.parent = SelfAvatarParent;
					SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.transform.localScale = munObjDefaultScale_;
				}

				AvatarPosObject.transform.parent = SingletonMonoBehaviour<IW_Bridge>.Instance.gameObject.transform;
				AvatarPosObject.transform.parent = null;
				AvatarPosObject.transform.localScale = avatarDefaultScale_;

				SingletonMonoBehaviour<MoveController>.Instance.transform.localScale = this.mainPcDefaultScale_;
				// Only an intermediate created by the attach path, identified by its name, is
				// destroyed.
				if (prevParent != null && prevParent.gameObject.name == "Normerel_ScaleAbsorber")
				{
					Object.Destroy(prevParent.gameObject);
				}
				IsSetParent = false;

				if (CameraModeManager.GetCurrentCameraModeInstance() is NormalCameraMode normalCamerMode)
				{
					if (normalCamerMode.ViewType == CameraViewType.Tps)
					{
						// TPSカメラなのでカメラに変更を入れる
						normalCamerMode.ChangeViewType(CameraViewType.Tps);
					}
				}
				var animationManager = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
				if (animationManager != null)
				{
					// 座標取得を変更する
					animationManager.SetAnimatorUpdateMode(AnimatorUpdateMode.Normal, true);
				}
			}
		}

		/// <summary>
		/// Only for devices below AndroidHigh or with ui3D. While attached, it places the camera
		/// rig under a new intermediate on a persistent follower object. Called from
		/// ParentObjectUpdate with no parent set, the attached branch does nothing and the detached
		/// branch restores the rig.
		/// </summary>
		public void SetParentObjectVRMoveController()
		{
			// VRのParent参照を変更する関数
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.AndroidHigh && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				return;
			}
			if (IsSetParent)
			{
				if (avatarPosParentObj_ != null)
				{
					if (!tmpAvatarPosParentObj_)
					{
						tmpAvatarPosParentObj_ = new GameObject("tmpAvatarPosParentObj");
						DontDestroyOnLoad(tmpAvatarPosParentObj_);
					}
					tmpAvatarPosParentObj_.transform.position = avatarPosParentObj_.transform.position;
					tmpAvatarPosParentObj_.transform.rotation = avatarPosParentObj_.transform.rotation;

					var scaleAbsorber = new GameObject("Normerel_ScaleAbsorber");
					scaleAbsorber.transform.parent = tmpAvatarPosParentObj_.transform;
					scaleAbsorber.transform.localPosition = Vector3.zero;
					scaleAbsorber.transform.localRotation = Quaternion.identity;

					SingletonMonoBehaviour<MoveController>.Instance.CameraRig.transform.parent = scaleAbsorber.transform;
				}
			}
			else
			{
				var prevParent = SingletonMonoBehaviour<MoveController>.Instance.CameraRig.transform.parent;
				SingletonMonoBehaviour<MoveController>.Instance.CameraRig.transform.parent = SingletonMonoBehaviour<DeviceTypeManager>.Instance.gameObject.transform;

				if (prevParent != null && prevParent.gameObject.name == "Normerel_ScaleAbsorber")
				{
					Object.Destroy(prevParent.gameObject);
				}

				// Destroys the follower only when it carries the name given at creation. After
				// destruction the Unity null check treats the field as empty, so the attach path
				// creates a fresh follower.
				if (tmpAvatarPosParentObj_ != null && tmpAvatarPosParentObj_.gameObject.name == "tmpAvatarPosParentObj")
				{
					Object.Destroy(tmpAvatarPosParentObj_.gameObject);
				}
			}
		}
		/// <summary>
		/// Copies the parent's pose onto the follower every frame, so the camera rig tracks the
		/// parent without being its child.
		/// </summary>
		public void ParentObjectUpdate()
		{
			if (!avatarPosParentObj_) SetParentObjectVRMoveController();
			if (tmpAvatarPosParentObj_ && avatarPosParentObj_)
			{
				tmpAvatarPosParentObj_.transform.position = avatarPosParentObj_.transform.position;
				tmpAvatarPosParentObj_.transform.rotation = avatarPosParentObj_.transform.rotation;
			}
		}

        
		/**
		 * @call_update
		 */
		void Update()
		{
			// In the world-check scene these room and avatar checks are skipped and the update
			// runs regardless.
			if (!SingletonMonoBehaviour<SceneManager>.Instance.IsWorldCheckScene())
			{
				if (RoomManager.NowRequestJoin()) return;	// 部屋に入る前は行わない
                if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
                {
					return;
                }
				if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo == null) return;
				if (null == SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar) return;
				if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam() && !VRMSync)
				{
					SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.SetIKParam();
				}
			}

			// Sends the rate set through MoveSpeedRate to the network once, then clears the flag.
			if (onChangeMoveSpeed) {
				SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMoveSpeedRate(moveSpeedRate);
				onChangeMoveSpeed = false;
			}
			// Cleared before navigation, so a frame without SetMoveNavi counts as no movement.
			moveVetor = Vector3.zero;

			if (move)
			{
				SetMoveNavi();
			}
			else // 移動中じゃない場合
			{
				if (!isStanding)
				{
					SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKParamNull();
				}
				UpdateGravity();
			}

            // リスポーン判定
            UpdateResSpwan();                                           
			
			// 移動、感情表現中のIK無効
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.AndroidHigh || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				if (this.IsTeleport || this.IsEmote)
				{
					SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync = false;
				}
			}

			// 動的なIK同期
			if(SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam())
			{
				// Mirrors the avatar parameter's IK flag so that other code can read it from here.
				this.IKSync = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync;
			}
			
			// ジャンプアニメーション更新
			JumpUpdate();
			// エモートアニメーション更新
			EmoteUpdate();
			// 分岐エモートアニメーション更新
			BookUpdate();
			//ボイスアニメーション更新
			VoiceUpdate();

			// 移動処理が終わった後に座標を更新する
			if(avatarPos && NetworkPlayerManager.Instance != null) {
				if(this.HeadObj!=null){
					MunObjSync.MoveType move = IsRun ? MunObjSync.MoveType.Run : MunObjSync.MoveType.Walk;
					NetworkPlayerManager.Instance.SetStandardPos(avatarPos.transform,NetworkHeight,move,SingletonMonoBehaviour<MoveManager>.Instance.HeadObj.transform,isNextBroadcast);
					isNextBroadcast = false;

					//base to head
					Transform forward = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.CameraTransform;
					if(forward)
					{
						if (CameraModeManager.CurrentCameraMode != CameraMode.CaldatraPhoto)
						{
							if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
							{
								// フォトモードは前後反転して取得する
								CameraModeBase pb = CameraModeManager.GetCurrentCameraModeInstance();
								if(pb != null && pb.isSelfieCam == true)
								{
									// 自撮りの場合のみカメラの前後反転を読み取る
									forward.rotation = new Quaternion(-forward.rotation.x, forward.rotation.y, -forward.rotation.z, forward.rotation.w);
								}
							}
							pikeQuaternion = forward.rotation;
								
						}
						else
						{
							// In CaldatraPhoto mode the last recorded rotation is reapplied, so the
							// head direction stays frozen.
							forward.rotation = pikeQuaternion;
						}
					}

					// フォト撮影時はカメラの方向
					if (CameraModeManager.CurrentCameraMode == CameraMode.Photo)
					{
						// In Photo mode the head direction is flattened onto the horizontal plane,
						// so the head does not tilt up or down.
						forward.forward = new Vector3(forward.forward.x, 0, forward.forward.z);
					}

					if (SingletonMonoBehaviour<UserInfoManager>.Instance.IsAvatarParam() && !VRMSync)
					{
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardIK(forward, LHandObj, RHandObj, SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.IKSync, LFootObj, RFootObj);
					}

				}
				
				//parent Object
				if (parentAttachId_ != 0)
				{
					// While attached, the local-mode position with the attach id is sent every
					// frame.
					NetworkPlayerManager.Instance.SendLocalMode(SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, true, parentAttachId_);
				}
            }

			// アニメーションに渡す移動方向の算出用にアバターの方向を取得
			Transform forwardStand = null;
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo != null && SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar != null)
			{
				forwardStand = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform;
			}
			//移動方向分類
			int moveDir = (isStanding ? GetMoveDir(ref moveVetor, forwardStand) : 0);
			if (moveDir == 0 && AppConfig.Instance.lrInputOperation == AppConfig.LRInputOperation.Move)
			{
				moveDir = GetMoveDirRight(ref moveVetor, forwardStand);
			}
			//ジャンプしている場合はpivotを反映しないが、この程度の誤差はそのまま
			if (moveAnimForced) moveDir = 1;

			// Refreshed every frame from the area settings; it defaults to true when there are no
			// area settings.
			enabledRote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanRotate ?? true;

			// TypeBの主観の場合は強制的にanimationさせる
			if (SingletonMonoBehaviour<MoveController>.Instance.TypeBCameraRoll)
			{
				moveDir = 1;
			}
			SingletonMonoBehaviour<MoveController>.Instance.TypeBCameraRoll = false;

			// Stored after EmoteUpdate has run, so within a frame EmoteUpdate reads the previous
			// frame's direction.
			if (this.lastMoveDir != moveDir)
			{
				lastMoveDir = moveDir;
			}

            //MovefunctionのAnimationManager.SetAnimationParameterにすると時間がかかるのでローカル化
            var avatarManager = SingletonMonoBehaviour<UserInfoManager>.Instance;
            // The animation parameters are written every frame from the values computed above.
            avatarManager.SetAnimationParameter(jumpParam, IsJumping);
			avatarManager.SetAnimationParameter(fallParam, IsFalling);
			avatarManager.SetAnimationParameter(moveDirParam, moveDir);
			avatarManager.SetAnimationParameter(runParam, IsRun);
			avatarManager.SetAnimationParameter(isOnChairParam, onChair);
			avatarManager.SetAnimationParameter(isPoseParam, IsPose);
		}
		void LateUpdate()
		{
			if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom) return;
			if (avatarPosParentObj_ != null)
			{
				// Horizontal displacement of the parent since the last frame. For example, a
				// parent moving 0.1 along x gives (0.1, 0, 0); SetMoveNavi multiplies it by
				// deltaTime before adding it.
				avatarPosParentOffset_ = avatarPosParentObj_.transform.position - prevAvatarPosParentPos_;
				avatarPosParentOffset_.y = 0;
				prevAvatarPosParentPos_ = avatarPosParentObj_.transform.position;
			}
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.AndroidHigh || SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				// ここ入れると動くようになる
				ParentObjectUpdate();
			}
			// The callback receives the body position every frame, not only when movement ends.
			if (moveConplete != null && avatarPos)
			{
				moveConplete.Invoke(avatarPos.transform.position, null);
			}

			// After a warp sets 5, this reaches 0 after five LateUpdate calls.
			if (nowWarping > 0)
			{
				nowWarping--;
			}
			if (onChair) OnChairUpdate();

			// A sitting avatar is considered standing again once the animator is in the idle
			// breath state and the avatar is off the chair.
			if (isStanding) return;
			// IDLE以外であれば何かしらの座りモーションが入っていると判定
			if (SingletonMonoBehaviour<UserInfoManager>.HasInstance == false) return;
			var animeMan = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.AnimationManager;
			if (animeMan == null) return;
			isStanding = animeMan.IsCurrentState(AnimationManager.AnimationType._idle_breath) && !onChair;
		}

		/**
		 * 移動できるようにセット
		 */
		public void SetTarget(Vector3 pos, Quaternion rot, moveUpdateCallBack callBack = null)
		{
			bool canMove = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanMove ?? true;

            if (!canMove)
            {
                return;
            }
            move = true;
			pos.y = 0;
			movePos.transform.position = pos;
			moveConplete = callBack;
		}
		/// <summary>
		/// Runs one navigation step and one gravity step right away, without setting the move flag.
		/// </summary>
		public void SetTargetAndMove(Vector3 pos, Quaternion rot, bool vrMoveCheck = true)
		{
			movePos.transform.position = pos;
			movePos.transform.localRotation = rot;
			SetMoveNavi(vrMoveCheck);
			UpdateGravity();
		}
		/// <summary>
		/// Stops navigation and returns the body transform, or null if none exists.
		/// </summary>
		public Transform JumpAvter()
		{
			move = false;
			if (avatarPos == null) return null;
			return this.avatarPos.transform;
		}
		
		/// <summary>
		/// Walking: the flat direction is multiplied by distance ÷ moveSpeed, then by moveSpeed ×
		/// deltaTime, so each frame covers deltaTime of the remaining distance. For example, 2 m
		/// away at 60 fps gives about 0.033 m. Running uses a constant runSpeed × deltaTime, which
		/// is 0.167 m per frame at 10.
		/// </summary>
		void SetMoveNavi(bool vrMoveCheck = true)
		{
			Vector3 move;
			Vector3 target = this.movePos.transform.position - this.avatarPos.transform.position;
			target.y = 0;

			float time = target.magnitude / moveSpeed;
			target.Normalize();

			float speed = moveSpeed;

			if (IsRun == true)
			{
				speed = runSpeed;
			}
			else
			{
				// Scaling by time makes the walking step proportional to the remaining distance
				// rather than constant.
				target *= time;
			}
			move = target * speed * Time.deltaTime;

			// クリエイターモードのみmovePosの座標を使用する
			if((SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.AndroidHigh && vrMoveCheck) && !IsTeleport)
			{
				// 移動先と現在のアバター座標から計算する
				move = movePos.transform.position - this.avatarPos.transform.position;
				move.y = 0;
			}
			moveVetor = move;
			// 乗り物に乗っている場合は移動をやらない
			if (moveAnimForced)
			{
				UpdateGravity();
			}
			else
			{
				// Gravity is added to the step before the collision-checked move. The parent's
				// offset is added as well so the body travels with the vehicle.
				avatarGravityProcess.Processing(ref move, IsFalling);
				if (avatarControl)
				{
					if (avatarPosParentObj_ != null)
					{
						move += avatarPosParentOffset_ * Time.deltaTime;
					}
					avatarControl.Move(move);
				}
			}
			// With a callback set, navigation ends after this one step.
			if (moveConplete != null)
			{
				moveConplete.Invoke(avatarPos.transform.position, null);
				this.move = false;
			}
		}

        /// <summary>
        /// Height starts at DEFAULT_HEIGHT. It is then measured as the distance from the avatar
        /// root to its camera transform, once before and once after the model is placed under
        /// avatarPos; the later value wins when both exist.
        /// </summary>
        public void SetLocalModel(GameObject obj)
		{
			SetHeight(DEFAULT_HEIGHT);
			IW_AvatarCustom avatarCustom;

			if (obj && obj.GetComponent<IW_AvatarCustom>())
			{
				avatarCustom = obj.GetComponent<IW_AvatarCustom>();
				if (avatarCustom)
				{
					var cameraTransform = avatarCustom.CameraTransform;
					if (cameraTransform)
					{
						var target = cameraTransform.parent.TransformPoint(cameraTransform.position);
						avatarCustom.CameraTransform.position = new Vector3(0, avatarCustom.CameraTransform.position.y, 0);
						SetHeight(Vector3.Distance(avatarCustom.CameraTransform.position, avatarCustom.transform.position));
					}
				}
			}
			// Any previous model is destroyed before the new one replaces it.
			if (oldObj)
			{
				Object.Destroy(oldObj);
			}

			oldObj = obj;
			oldObj.transform.SetParent(avatarPos.transform, false);
			oldObj.transform.localPosition = Vector3.zero;
			oldObj.transform.localScale = Vector3.one;

            // Models whose name contains "vrcapp" are scaled down to 0.01.
            if (oldObj.name.Contains("vrcapp"))
            {
                oldObj.transform.localScale = Vector3.one * 0.01f;
            }

			// Default avatars are raised 0.06 above the body origin.
			if (obj.GetComponent<DefaultAvatarWrapper>())
			{
				oldObj.transform.localPosition = new Vector3(0f, 0.06f, 0f
				);
			}
			oldObj.transform.localRotation = Quaternion.identity;

			if(AvatarDisplayLimit.Instance)
			{
				AvatarDisplayLimit.Instance.BeginDisplayLimit(oldObj);
			}

			// Guarantees that IW_AvatarCustom and IW_AvatarParameter exist on the model, adding
			// them when absent.
			avatarCustom = oldObj.GetComponentInChildren<IW_AvatarCustom>();
			if (avatarCustom == null)
			{
				avatarCustom = oldObj.gameObject.AddComponent<IW_AvatarCustom>();
			}

			if (avatarCustom != null)
			{
				// 高さ取得
				avatarCustom.ComponentCustomDataSet();
				var cameraTransform = avatarCustom.CameraTransform;
				if (cameraTransform)
				{
					var target = cameraTransform.parent.TransformPoint(cameraTransform.position);
					SetHeight(Vector3.Distance(avatarCustom.CameraTransform.position, avatarCustom.transform.position));
				}
			}

			var avatarParameter = oldObj.GetComponentInChildren<IW_AvatarParameter>();
			if (avatarParameter == null)
			{
				avatarParameter = oldObj.AddComponent<IW_AvatarParameter>();
			}

			var avatarIK = avatarParameter != null;


			//高さNaN修正
			avatarJumpProcess.OptimizeJumpHeight(DEFAULT_HEIGHT, this.Height);

			//スピード設定
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetMoveSpeedRate(moveSpeedRate);

			//高さ設定用
			if (onUpdateAvatarHeight != null) onUpdateAvatarHeight();

			// Picks the controller height used during jumps. For a typical size of (0.6, 1.7, 0.3)
			// the result is 1.7; a model deeper along z than it is tall gives its z size.
			Bound = LocalObjBounds(Avatar);
			if (Bound.size.y < Bound.size.x)
			{
				boundSize = Bound.size.x;
			}
			if (Bound.size.y < Bound.size.z)
			{
				boundSize = Bound.size.z;
			}
			else
			{
				boundSize = Bound.size.y;
			}
		}
		/// <summary>
		/// Sets only the body's world rotation, with no area permission check.
		/// </summary>
		public void SetAvatarRotation(Quaternion rot, bool movoPosUpdate = false)
		{
			if (!avatarPos) return;
			avatarPos.transform.rotation = rot;
		}
		/// <summary>
		/// Does nothing when the area forbids rotation. With movoPosUpdate the same local angles
		/// are also applied to movePos.
		/// </summary>
		public void SetAvatarRotationToLocalEulerAngles(Vector3 rot, bool movoPosUpdate = false)
		{
			if (!avatarPos) return;
			if (SingletonMonoBehaviour<UserInfoManager>.HasInstance)
			{
				bool rotSet = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AreaAvatarInfo?.isCanRotate ?? true;
				if (!rotSet) return;
			}
			
			avatarPos.transform.localEulerAngles = rot;
			if (!movoPosUpdate) return;
			if (!movePos) return;
			movePos.transform.localEulerAngles = rot;
		}
		/// <summary>
		/// Returns identity when the body does not exist.
		/// </summary>
		public Quaternion GetAvatarQuaernion()
		{
			if (avatarPos) return avatarPos.transform.rotation;
			return Quaternion.identity;
		}

		/// <summary>
		/// Only the yaw of the transform is applied to both objects, but lastWarpRot keeps the full
		/// rotation. Input.ResetInputAxes clears held input so the warp is not followed at once by
		/// leftover movement.
		/// </summary>
		public void SetWarpMove(Transform trans)
		{
			movePos.transform.position = trans.position;
			movePos.transform.rotation = Quaternion.Euler(0, trans.rotation.eulerAngles.y, 0);
			avatarPos.transform.position = trans.position;
			avatarPos.transform.rotation = Quaternion.Euler(0, trans.rotation.eulerAngles.y, 0);
			this.lastWarpPos = trans.position;
			this.lastWarpRot = trans.rotation;

			if (moveConplete != null)
			{
				moveConplete.Invoke(avatarPos.transform.position, avatarPos.transform.rotation);
			}

			WarpCameraSetting();
			nowWarping = 5;
			Input.ResetInputAxes();

			isNextBroadcast = true;
		}
		/// <summary>
		/// Keeps the current rotation and does not invoke the callback.
		/// </summary>
		public void SetWarpMove(Vector3 pos)
		{
			movePos.transform.position = pos;
			avatarPos.transform.position = pos;
			this.lastWarpPos = pos;
			this.lastWarpRot = avatarPos.transform.rotation;

			WarpCameraSetting();
			nowWarping = 5;
			Input.ResetInputAxes();

			isNextBroadcast = true;
		}
		/// <summary>
		/// Applies the full Euler rotation to both objects and reports it to the callback.
		/// </summary>
		public void SetWarpMove(Vector3 pos, Vector3 rot)
		{
			movePos.transform.position = pos;
			movePos.transform.rotation = Quaternion.Euler(rot);
			avatarPos.transform.position = pos;
			avatarPos.transform.rotation = Quaternion.Euler(rot);
			this.lastWarpPos = pos;
			this.lastWarpRot = Quaternion.Euler(rot);

			if (moveConplete != null)
			{
				moveConplete.Invoke(avatarPos.transform.position, avatarPos.transform.rotation);
			}

			WarpCameraSetting();
			nowWarping = 5;
			Input.ResetInputAxes();

			isNextBroadcast = true;
		}
		

		/// <summary>
		/// On Android devices gravity is always applied. On others it is applied only while
		/// navigating or airborne, and a grounded idle body returns before the callback.
		/// </summary>
		public void UpdateGravity()
		{
			if (isGravityEnable == false) return;
			Vector3 move = Vector3.zero;
			avatarGravityProcess.Processing(ref move, IsFalling);

			switch (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device)
			{
				case DeviceTypeManager.Device.AndroidLow:
				case DeviceTypeManager.Device.AndroidHigh:
					if (avatarControl)
					{
						avatarControl.Move(move);
					}
					break;
				default:
					if (avatarControl && (this.move || !avatarControl.isGrounded)) avatarControl.Move(move);
					else return;
					break;
			}
			if (moveConplete != null && avatarPos) moveConplete.Invoke(avatarPos.transform.position, null);
		}
		
		/// <summary>
		/// Sums the gravity step while airborne and resets the sum on landing. With the default of
		/// -50, once the summed per-frame drops pass -50 the avatar respawns; falling below y =
		/// -100 also respawns it. Seated avatars skip both checks.
		/// </summary>
		public void UpdateResSpwan()
		{
			if (OnChair) return;
            Vector3 move = Vector3.zero;
            avatarGravityProcess.Processing(ref move, IsFalling);

            if (avatarControl && avatarControl.isGrounded)
			{
				respawnFallSave = 0;
			}
			else
			{
				respawnFallSave += move.y;

				if (respawnFallDeistance > respawnFallSave)
				{
					respawnFallSave = 0;
					ResSpwan();
				}
			}

			if (avatarPos && avatarPos.transform.position.y < respawnWorldPoint)
			{
				ResSpwan();
			}
		}
		/// <summary>
		/// Does nothing if the state is unchanged. Hiding records which children were active and
		/// deactivates all of them; showing reactivates only the recorded indexes, which assumes
		/// the child order has not changed in between.
		/// </summary>
		public void AvatarShowUpdate(bool active)
		{
			if (active == AvaterActive) return;
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo == null || SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar == null) return;
			AvaterActive = active;
			var obj = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform;
			if (active == true)
			{
				foreach (int index in activeList)
				{
					obj.GetChild(index).gameObject.SetActive(true);
				}
				activeList.Clear();
			}
			else
			{
				for (int i = 0; i < obj.childCount; i++)
				{
					if (obj.GetChild(i).gameObject.activeSelf == true)
					{
						activeList.Add(i);
					}
					obj.GetChild(i).gameObject.SetActive(false);
				}
			}
		}
		Vector3 chairBasePos = Vector3.zero;
		/// <summary>
		/// Worked example: last warp at the origin facing +z, sit offset 0.5, offsetY 0.4, base y
		/// 0. The first two terms cancel to (0,0,0), y becomes 0.4, and the last term adds 0.55
		/// along forward, giving (0, 0.4, 0.55).
		/// </summary>
		public void OnChairUpdate()
		{
			// The seat height is captured at the first LateUpdate after the chair state changes.
			if (isChairSet)
			{
				chairBasePos = avatarPos.transform.position;
				isChairSet = false;
			}
			Vector3 vec = lastWarpRot * Vector3.forward * chairOffsetSit;
			Vector3 target = (lastWarpPos - vec);
			Vector3 vecF = avatarPos.transform.forward * chairOffsetSit;
			vecF.y = 0;

			Vector3 target2 = target + vecF;
			target2.y = chairBasePos.y + chairOffsetY;

			target2 = target2 + avatarPos.transform.forward * (chairOffsetSit * 1.1f);
			avatarPos.transform.position = target2;
		}
		
		/// <summary>
		/// Uses the area's jump permission as its gate. isChairSet is raised only on an actual
		/// change, so the seat height is captured once per sit.
		/// </summary>
		public void SetOnChair(bool isOn, float offsetY = 0, float offsetCamera = 0,float offsetSit = 0)
		{
			if (!(SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AreaAvatarInfo?.isCanJump ?? true)) return;

			bool wasOnChair = OnChair;
			OnChair = isOn;
			chairOffsetY = offsetY;
			chairOffsetSit = offsetSit;
			CameraOffset = offsetCamera;
			if (isOn != wasOnChair)
			{
				isChairSet = true;
			}
		}
		/// <summary>
		/// The hit flag is cleared while not jumping and otherwise carries the previous frame's
		/// ceiling contact into the jump process. If the jump ends during Processing, MoveDir is
		/// updated at once.
		/// </summary>
		public void JumpUpdate()
		{
			if (IsJumping == false) IsControllerHit = false;
			AvatarControlSet(IsJumping);
			
			if (!IsJumping) return;

			Vector3 move = Vector3.zero;
			IKController ik = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo?.AvatarParameter?.IKController;
			avatarJumpProcess.Processing(ref move, AvatarPosTransform.position.y, ik, IsControllerHit);
			
			if(IsJumping == false)
			{
				SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameter(MoveDirParam, GetMoveDir(ref moveVetor, SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform));
			}

			if (avatarControl)
			{
				var collisionInfo = avatarControl.Move(move);
				// Counts as a ceiling hit only when the flags equal Above exactly; Above combined
				// with Sides does not count.
				IsControllerHit = (collisionInfo == CollisionFlags.Above);
			}
		}
		
		bool isAvatarControlSet = false;
		Vector3 idleCenter;
		float idleHeight;
		/// <summary>
		/// Acts only when the jump state changes. On entering a jump it saves the idle capsule and
		/// sets height to boundSize with the centre at half of it, for example 1.7 tall centred at
		/// 0.85; on leaving it restores the saved shape.
		/// </summary>
		void AvatarControlSet(bool isJump)
		{
			if(avatarControl == null) return;
			if(isJump == isAvatarControlSet) return;
			isAvatarControlSet = isJump;

			if(isAvatarControlSet)
			{
				idleCenter = avatarControl.center;
				idleHeight = avatarControl.height;
				avatarControl.center = new Vector3(0, boundSize / 2, 0);
				avatarControl.height = boundSize;
            }
            else
            {
				avatarControl.center = idleCenter ;
				avatarControl.height = idleHeight;
            }
        }

		public bool isHandBook { get; private set; } = false;
		int currentPlayAnimState = 0;
		/// <summary>
		/// For Pike, once the world finishes initialising, it replays the kept purchase selection a
		/// single time. An adult item is dropped in a room without the age limit, and the kept
		/// values are always cleared.
		/// </summary>
		void BookUpdate()
		{
			AnimationManager animationManager = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.AnimationManager;
			if (animationManager == null)
			{
				return;
			}


			if (AppConfig.projectId == AppConfig.ProjectId.Pike)
			{
				// かなりキワキワで実行してる
				if (SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFinishInitializeWorldScene)
				{
                    // ワールド入場時に分岐エモート再生
                    MenuPurchaseHistory history = MainMenu.Instance.purchaseHistory;
					if (history != null)
					{
                        int target = history.selectItemKeep;
						if (target != -1)
						{
							bool adult = history.isAdultSelectItemKeep;
							if (!SingletonMonoBehaviour<RoomInfoManager>.Instance.ageLimitRoomFlag)
							{
								// 選択したのがR18だったらステータスを下げる
								// キャッシュ側がリセットされない場合があるからセットだけはおこなう
								if (adult)
								{
									target = -1;
								}
							}
							if (target != -1)
							{
								history.selectItem = target;
								history.isAdultSelectItem = adult;
								history.ItemActiveSelect(target);		// ここで再生される
								isHandBook = true;
								currentPlayAnimState = 0;
							}
							history.selectItemKeep = -1;
							history.isAdultSelectItemKeep = false;
						}
					}
				}
            }

			
			// Reacts only when the layer-0 state changes. Hashes missing from the map are recorded
			// but cause no action.
			int hash = animationManager.AvatarAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			if(hash == currentPlayAnimState)
			{
				return;
			}
			currentPlayAnimState = hash;


			if (animationManager.animationHashToAnimTypes.ContainsKey(hash))
			{
				AnimationManager.AnimationType animationType = animationManager.animationHashToAnimTypes[hash];
				// Emote and reading states remove the held book and hide the hand; any other
				// mapped state puts the book back if it had been removed.
				if (
					animationType == AnimationManager.AnimationType.Emote ||
					animationType == AnimationManager.AnimationType.LoopEmote ||
					animationType == AnimationManager.AnimationType.EmoteWait ||
					animationType == AnimationManager.AnimationType.loop_get1 ||
					animationType == AnimationManager.AnimationType.loop_get2 ||
					animationType == AnimationManager.AnimationType.loop_read)
				{
					// 何か見ていたら手の表示を削除する
					if (MainMenu.Instance.purchaseHistory.selectImage != string.Empty)
					{
						SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(
							SingletonMonoBehaviour<MoveManager>.Instance.HandParam, false);
						IW_BridgeGimmick.instance.DestroyPikeBook();
						isHandBook = true;
					}
				}
				else
				{
					if (isHandBook is true)
					{
						// 手を戻す
						var currentPikeBookPath = MainMenu.Instance.purchaseHistory.selectImage;
						IW_BridgeGimmick ib = IW_BridgeGimmick.instance;
						if (currentPikeBookPath != string.Empty)
						{
							ib.DestroyPikeBook();
							SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(
								SingletonMonoBehaviour<MoveManager>.Instance.HandParam, true);
							ib.CallDynamicGimmick_PikeBook(currentPikeBookPath);
						}

						isHandBook = false;
					}
				}
			}
		}
		/// <summary>
		/// While jumping or moving, queued emote triggers are cleared and any pose ends. Particle
		/// effects are reset only if the previous frame was also moving and player movement is
		/// enabled.
		/// </summary>
		void EmoteUpdate()
		{
			Transform forward = null;
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo != null && SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar != null)
			{
				forward = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform;
			}
			int moveDir = GetMoveDir(ref moveVetor, forward);
			
			if (IsJumping || moveDir > 0 || moveDir < 0)
			{
				//**切断エモートのタイプだけ、ループにも属しているため、こいつらに止めてほしくない**
				EmoteManager emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
				if (emote == null) return;

				// 以下の分岐エモートのような、常時再生するエモートは強制的に停止する
				// 分岐エモートをこの位置にいれると若干見た目が悪くなる
				if(LatsMoveDir != 0 && playerMoveEnabled)
				{
					emote.particleManager.ResetEffect();
				}
				emote.animationManager.AvatarAnimator.ResetTrigger("Emote");
				emote.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
				emote.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
				IsPose = false;
				emote.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
				
			}
			
			if(lastMoveDir!=0)
            {
                SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
            }


			if (onChair)
			{
				// While seated, IsChairEmote becomes true if an emote is playing or the microphone
				// is unmuted. On standing up, that flag makes the StandChair trigger fire once.
				IsChairEmote = IsEmote;
				if(IsChairEmote == false)
				{
					IsChairEmote = !SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute();
				}
				EmoteManager emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
				if (emote != null)
				{
					emote.animationManager.AvatarAnimator.ResetTrigger("StandChair");
				}
			}
			else
			{
				//onChairから立つアニメーションのみ立ち状態からは採用します
				if (IsChairEmote)
				{
					EmoteManager emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
					if (emote == null) return;
					emote.particleManager.ResetEffect();
					emote.animationManager.AvatarAnimator.SetTrigger("StandChair");
					emote.animationManager.AvatarAnimator.ResetTrigger("Emote");
					emote.animationManager.AvatarAnimator.ResetTrigger("LoopEmote");
					emote.animationManager.AvatarAnimator.ResetTrigger("VoiceEmote");
					IsChairEmote = false;
					emote.animationManager.CheckSetApplauseEmoteLoopCancelRequest();
				}
			}
		}
		/// <summary>
		/// threshold is 1 while the voice service reports speech and 0 otherwise. Jumping, running,
		/// emoting (unless raised hands are playing) or a chair state stops speech animation, and
		/// moving also starts the MotionEndTime suppression.
		/// </summary>
		void VoiceUpdate()
		{
			// エモートが有効になってなければ感情表現は行わない
			if (AppConfig.Instance.EmoteEnabled == false) return;
			// 音声データが読み込まれてなければ動かないようにする
			if (voiceData == null)
			{
				return;
			}


			// VRの場合はアニメーションの値を同期する
			if (AppStarter.device == DeviceTypeManager.Device.VR)
			{
				SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(this.VRVoice, this.IsSpeak);
			}

			// 音量が調整されていた場合はこれで補正する
			float threshold = SingletonMonoBehaviour<MMVVServiceManager>.Instance.IsSpeaking() ? 1.0f : 0.0f;
			
			// プレイヤーが喋っていなければfalse
			if (threshold > 1.0f) threshold = 1.0f;
			if (threshold < 0.0f) threshold = 0.0f;

			Transform forward = null;
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo != null && SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar != null)
			{
				forward = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.Avatar.transform;
			}
			int moveDir = GetMoveDir(ref moveVetor, forward);

			// 発話感情表現ができない状態を弾く
			var animMan = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.AnimationManager;
			if (animMan == null) return;
			if (IsJumping || IsRun || (IsEmote && !SingletonMonoBehaviour<AnimationEventManager>.Instance.isPlayRaisedHands) || animMan.IsCurrentState(AnimationManager.AnimationType._on_chair) || animMan.IsCurrentState(AnimationManager.AnimationType._stand_chair))
			{
				//エモート再生中ならフラグを落とす
				IsSpeak = false;
				return;
			}

			// 移動中の場合は止める
			if (moveDir > 0)
			{
				VoiceChatEmoteStop(MotionEndTime);
				IsSpeak = false;
				return;
			}

			// Counts down the suppression time; no new voice emote can start until it reaches
			// zero.
			if (motioncounttime > 0.0f)
			{
				motioncounttime -= Time.deltaTime;
			}
			if (motioncounttime > 0.0f)
			{
				return;
			}

			// 閾値以上声を出していたら
			if (threshold > 0.0f && IsSpeak == false)
			{
				IsSpeak = true;
				// Random.Range with integers excludes the upper bound, so any index in voiceData
				// can be chosen.
				int id = Random.Range(0, voiceData.Length);

                EmoteManager emote = SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager;
				IsEmote = false;
				emote.PlayVoiceEmote(voiceData[id].ID, 2f);
			}

			if (IsSpeak == false) return;
			// When speech stops, the idle animation is played unless the avatar is seated.
			if (threshold <= 0.0f)
			{
				IsSpeak = false;
				// 強引だけど喋るのをやめて座りモーションじゃなければアイドル状態に戻す
				if (OnChair) return;
				SingletonMonoBehaviour<UserInfoManager>.Instance.PlayIdleAnimation();
			}

		}
		/// <summary>
		/// A negative time selects MotionEndTime.
		/// </summary>
		public void VoiceChatEmoteStop(float time = -1f)
		{
			if(time < 0) time = MotionEndTime;
			motioncounttime = time;
		}

		public void ResSpwan()
		{
			Transform point = null;
			if (!GetWorldSpawnPoint(ref point)) {
                Debug.Log("can not warp because not found 'IW_World Component' or 'IW_World in spawn param'");
                return;
			}
			SetWarpMove(point);
		}
		/// <summary>
		/// Tries the points for NextSpawnTarget first, then the direct spawn points (after
		/// optionally naming one), then the world's default points. It picks one at random and
		/// re-enables gravity; on failure point is left unchanged.
		/// </summary>
		public static bool GetWorldSpawnPoint(ref Transform point, string pointName = null)
		{
			var world = IwSdk.Component.Gimmick.World.IW_World.GetWorld();
			if (!world) return false;

			var targetArray = world.GetSpawnPoint(SingletonMonoBehaviour<MoveManager>.Instance.NextSpawnTarget);

			if (targetArray.Length == 0)
            {
                if(pointName != null && pointName != "")
				{
					world.DirectSawnPoint = pointName;
				}

				targetArray = world.GetDirectSawnPoint();
				if(targetArray.Length == 0) {
					targetArray = world.GetSpawnPoint();
				}
			}


			int pointLength = targetArray.Length;
			if (pointLength == 0)
			{
				return false;
			}

			int selectIndex = Random.Range(0, pointLength);
			point = targetArray[selectIndex];

			SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(true);
			return true;
		}

		/// <summary>
		/// Uses the same fallback order without naming a direct point. An index outside the chosen
		/// array returns false.
		/// </summary>
		public static bool GetWorldSpawnPoint(ref Transform point, int spawn_index)
		{
			var world = IwSdk.Component.Gimmick.World.IW_World.GetWorld();
			if (!world) return false;

			var targetArray = world.GetSpawnPoint(SingletonMonoBehaviour<MoveManager>.Instance.NextSpawnTarget);

			if (targetArray.Length == 0)
			{
				targetArray = world.GetDirectSawnPoint();
				if (targetArray.Length == 0) {
					targetArray = world.GetSpawnPoint();
				}
			}
			
			if(0 > spawn_index || targetArray.Length <= spawn_index)
			{
				return false;
			}
			point = targetArray[spawn_index];

			SingletonMonoBehaviour<MoveManager>.Instance.SetGravityUpdate(true);
			return true;
		}

		/// <summary>
		/// Divides the local scale by the world scale, then multiplies by the wanted scale. For
		/// example, under a parent scaled 2, a local scale of 1 becomes 0.5, giving a world scale
		/// of 1.
		/// </summary>
		public Vector3 ScaleControll(Transform target, Vector3 defaultScale)
		{
			Vector3 curScale = target.lossyScale;
			Vector3 locScale = target.localScale;

			target.localScale = new Vector3(
				locScale.x / curScale.x * defaultScale.x,
				locScale.y / curScale.y * defaultScale.y,
				locScale.z / curScale.z * defaultScale.z
			);

			return target.localScale;
		}

		/// <summary>
		/// StopAllCoroutines stops every coroutine running on this component.
		/// </summary>
		private void WarpCameraSetting()
		{
			SingletonMonoBehaviour<MoveController>.Instance.DeviceCameraSetting();
			StopAllCoroutines();
		}

		/// <summary>
		/// Writes onChair directly, so the OnChair setter and its network notification are
		/// bypassed.
		/// </summary>
		public void ResetAnimation()
		{
			avatarJumpProcess.StopJump();
			moveDir = 0;
			IsRun = false;
			onChair = false;
			isStanding = true;
			IsSpeak = false;
			SingletonMonoBehaviour<UserInfoManager>.Instance.ResetAllAnimationParameterValues();
			SingletonMonoBehaviour<UserInfoManager>.Instance.PlayIdleAnimation();
		}

		/// <summary>
		/// Returns only x and z offsets, and only while the current event area is parallel;
		/// otherwise it returns zero.
		/// </summary>
		public Vector3 GetAreaDist()
		{
			Vector3 distOffset = Vector3.zero;

			if( RoomInfoManager.Instance._nowEventAreaInfo != null && RoomInfoManager.Instance._nowEventAreaInfo.isParallel)
			{
				// エリア毎のオフセットを取得
				distOffset.x = roomAllowData.parallelOffsetX;
				distOffset.z = roomAllowData.parallelOffsetZ;
			}

			return distOffset;
		}

		public void TPSCameraMoveStop()
		{
			if(tpsCameraList == null) return;
			for(int i = 0; i < tpsCameraList.Length; ++i)
			{
				if(tpsCameraList[i] != null)
				{
					tpsCameraList[i].UpdateInputValue(Vector2.zero);
				}
			}
		}

		/// <summary>
		/// Casts down from 0.3 above the left foot, ignoring the Delta_Player layer and triggers.
		/// It returns the foot's height above the hit, for example a foot at 1.05 over ground at
		/// 1.0 gives 0.05. With no animator, no hit or an exception, it returns 0.1.
		/// </summary>
		public float GetFootPosY(Animator animator)
        {
			float footPosY = 0.1f;
			try
			{
				if (animator != null)
				{
					// 左足の座標を検出
					var pos = animator.GetBoneTransform(HumanBodyBones.LeftFoot).position;

					// レイヤに含まれないマスク作成
					var layerName = "Delta_Player";
					var layer = ~(1 << LayerMask.NameToLayer(layerName));
					if (Physics.Raycast(pos + Vector3.up * 0.3f, Vector3.down, out var hit, float.MaxValue, layer ,QueryTriggerInteraction.Ignore))
					{
						footPosY = pos.y - hit.point.y;
					}
				}
			}
			catch (System.Exception e)
			{
				// アバターのロードが終わっていない段階で左足を参照しに行ける可能性あり
				Debug.LogException(e);
			}
			return footPosY;
		}
		public float GetFootPosY(GameObject target)
        {
			Animator animator = null;
			if(target != null)
            {
				animator = target.GetComponent<Animator>();
			}
			return GetFootPosY(animator);
        }
		//spineを継承して箇別オブジェクトを参照
		public Bounds LocalObjBounds(GameObject target)
		{
			Bounds combinedBounds = new Bounds();
			combinedBounds = ChildObjBounds(target, combinedBounds);
			Vector3 pos = this.transform.position;
			Vector3 scale = this.transform.lossyScale;
			Vector3 center = new Vector3((combinedBounds.center.x - pos.x) / scale.x, (combinedBounds.center.y - pos.y) / scale.y, (combinedBounds.center.z - pos.z) / scale.z);
			Vector3 size = new Vector3(combinedBounds.size.x / scale.x, combinedBounds.size.y / scale.y, combinedBounds.size.z / scale.z);
			return new Bounds(center, size);
		}
		/// <summary>
		/// For each skinned mesh, the centre is the mesh centre plus the renderer's world position,
		/// and the size is the mesh size times its world scale. Rotation is not applied.
		/// </summary>
		Bounds ChildObjBounds(GameObject target, Bounds bounds)
		{
			foreach (SkinnedMeshRenderer render in target.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				if(render != null)
				{
					Vector3 pos = render.transform.position - render.transform.localPosition;
					Vector3 scale = render.transform.lossyScale;

					var meshBounds = render.sharedMesh.bounds;

					// Compute rotated bounds
					var rotatedCenter = meshBounds.center + pos + render.transform.localPosition;
					var rotatedSize = Vector3.Scale(meshBounds.size, scale);

					// Compute global bounds
					var globalMin = rotatedCenter - rotatedSize / 2f;
					var globalMax = rotatedCenter + rotatedSize / 2f;

					// The first mesh seeds the bounds at its own centre, so the default bounds at
					// the origin are not included in the box.
					if (bounds.size == Vector3.zero)
					{
						bounds = new Bounds(rotatedCenter, Vector3.zero);
					}
					bounds.Encapsulate(globalMin);
					bounds.Encapsulate(globalMax);
				}
			}

			return bounds;
		}
	}
}
