/*
 * Drives the floating tag over a player's avatar: name, comment, face picture, web-camera image,
 * voice-chat status icons and a volume bar. Voice-chat state arrives through the SetVoiceChatInfo*
 * setters, and each one marks its piece as Acquired. The icon selection in SetVoiceChatIconActive
 * runs only once both the channel info and the mic-muted state have arrived. Every frame, Update
 * scales the volume bar from audio energy, keeps a one-second hold on whether received audio is
 * present, and rechecks the face picture once a second. The local player's tag is filled by
 * SetPlayerNamePlateDataInfo; other players' tags carry an OtherPlayer whose display range and
 * distance limit what is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Delta.Ui.World;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Avatar;
using static Delta.Avatar.Communicator;
using Delta.Avatar.Default;
using Delta.Network;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.GameTime;
using ImageDistribution;

namespace Delta.Ui.World
{
/// <summary>
/// 名前表示用タグ.
/// </summary>
public class NamePlate : MonoBehaviour
{
	/// <summary>
	/// Supplies the uuid used as the key for face-picture lookups, audio energy queries and the
	/// early exit in SetVoiceChatIconActive(bool); Awake also hands it to voiceChatInfo_.
	/// </summary>
	[SerializeField] public UserBaseInfoDisplayController userBaseInfoDisplayController = null;
	[SerializeField] private Image namePlate = null;
	[SerializeField] private Image facePicture = null;
	[SerializeField] private Image webCamera = null;
	[SerializeField] private float textMargin = 70;
	/// <summary>
	/// Two plates carry the same comment text, and SetNamePlateActive shows at most one: plate 2
	/// while the web-camera image is visible, plate 1 otherwise.
	/// </summary>
	[SerializeField] private GameObject commentPlate1 = null;
	[SerializeField] private Text commentText1 = null;
	[SerializeField] private GameObject commentPlate2 = null;
	[SerializeField] private Text commentText2 = null;
	/// <summary>
	/// Set by SetCommentText to whether the last comment was non-empty; SetNamePlateActive shows a
	/// comment plate only while this and the plate's own active flag are both true.
	/// </summary>
	private bool isComment = false;
	/// <summary>
	/// Each status icon is paired with a spacer object; Awake groups every icon with its spacer so
	/// the two are always switched together.
	/// </summary>
	[SerializeField] private GameObject icon_mic_mute = null;
	[SerializeField] private GameObject space_mic_mute = null;
	[SerializeField] private GameObject icon_mic_mute2 = null;
	[SerializeField] private GameObject space_mic_mute2 = null;
	[SerializeField] private GameObject icon_mic_mute3 = null;
	[SerializeField] private GameObject space_mic_mute3 = null;
	[SerializeField] private GameObject icon_mic_same = null;
	[SerializeField] private GameObject space_mic_same = null;
	[SerializeField] private GameObject icon_mic_other = null;
	[SerializeField] private GameObject space_mic_other = null;
	[SerializeField] private GameObject icon_private = null;
	[SerializeField] private GameObject space_private = null;
	[SerializeField] private GameObject icon_loudspeaker = null;
	[SerializeField] private GameObject space_loudspeaker = null;
	[SerializeField] private GameObject icon_heaetTak = null;
	[SerializeField] private GameObject space_heaetTak = null;
	[SerializeField] private GameObject nameFrame = null;
	/// <summary>
	/// Flat list of every icon and spacer, filled in Awake in pair order; the private
	/// SetVoiceChatIconActive uses it to find what to hide, and SetVoiceChatIconInactive hides all
	/// of it.
	/// </summary>
	private List<GameObject> voiceChatObjs_ = new List<GameObject>();
	[SerializeField] private GameObject voiceChatVolume = null;
	[SerializeField] private GameObject voiceChatVolumeFrame = null;
	private VoiceChatInfo voiceChatInfo_ = new VoiceChatInfo();
	private string channelId_ = "";

	/// <summary>
	/// Stays null on the local player's plate; when set, its inDisplayRange and distance gate the
	/// plate, face picture and web camera.
	/// </summary>
	private OtherPlayer otherPlayer_ = null;
	private GameObject[] voiceChatObjs_mic_mute_ = null;
	private GameObject[] voiceChatObjs_mic_mute2_ = null;
	private GameObject[] voiceChatObjs_mic_mute3_ = null;
	private GameObject[] voiceChatObjs_mic_same_ = null;
	private GameObject[] voiceChatObjs_mic_other_ = null;
	private GameObject[] voiceChatObjs_private_ = null;
	private GameObject[] voiceChatObjs_loudspeaker_ = null;
	private GameObject[] voiceChatObjs_heaetTak_ = null;
	private bool isOnseThumbnailCheck = false;
	private const float ChannelParticipantCheckTime = 1.0f;
	/// <summary>
	/// Seconds that voiceChatInfo_.isExistRecvBuffer stays true after the last frame with positive
	/// audio energy; existRecvBufferCheckTimer_ counts this down in Update.
	/// </summary>
	private const float ExistRecvBufferCheckTime = 1.0f;
	private float existRecvBufferCheckTimer_ = 0.0f;
	/// <summary>
	/// The face picture is rechecked once per second in Update and, for other players, is shown
	/// only while they are closer than FacePictureValidDistance.
	/// </summary>
	private const float FacePictureValidDistanceCheckTime = 1.0f;
	private float facePictureValidDistanceCheckTimer_ = 0.0f;
	private const float FacePictureValidDistance = 3.0f;
	/// <summary>
	/// The web-camera image for another player is allowed only below WebCameraValidDistance, which
	/// is twice the face-picture range.
	/// </summary>
	private const float WebCameraValidDistanceCheckTime = 1.0f;
	private float webCameraValidDistanceCheckTimer_ = 0.0f;
	private const float WebCameraValidDistance = 6.0f;
	/// <summary>
	/// For other players, the last positive energy is held in audioEnergy_ and decays; after
	/// AudioEnergyCheckTime seconds without energy it is reset to zero.
	/// </summary>
	private const float AudioEnergyCheckTime = 0.5f;
	private float audioEnergyCheckTimer_ = 0.0f;
	private float audioEnergy_ = 0.0f;

	/// <summary>
	/// Tracks whether each piece of voice-chat info has arrived for this plate; only Unacquired and
	/// Acquired are assigned in this class.
	/// </summary>
	private enum InfoState
    {
		Unacquired,
		Acquiring,
		Acquired,
    }
	private InfoState infoState_ = InfoState.Unacquired;
	private InfoState infoMicMutedState_ = InfoState.Unacquired;
	private InfoState infoCamMutedState_ = InfoState.Unacquired;
	private InfoState infoCamFlipState_ = InfoState.Unacquired;
	private InfoState infoCamResolutionState_ = InfoState.Unacquired;
	/// <summary>
	/// Requested visibility of the voice-chat icons; the parameterless SetVoiceChatIconActive does
	/// nothing while this is false.
	/// </summary>
	private bool voiceChatIconActive_ = false;
	/// <summary>
	/// When this is HeartId.Talk, the talk icon pair is shown in addition to whatever status icons
	/// are chosen.
	/// </summary>
	private HeartId heartId_ = HeartId.Walk;

	public Image GetFacePicture()
	{
		return facePicture;
	}

	public Image GetWebCamera()
	{
		return webCamera;
	}

	public OtherPlayer otherPlayer
    {
        set
		{
			otherPlayer_ = value;
		}
		get
        {
			return otherPlayer_;
		}
	}

	/// <summary>
	/// Set to true only by SetPlayerNamePlateDataInfo; it selects the own-microphone energy path in
	/// Update and the self branch of the icon selection.
	/// </summary>
	public bool isSelfPlayer { get; private set; }

	public VoiceChatInfo voiceChatInfo
    {
        get
		{
			return this.voiceChatInfo_;
		}
	}

	//*************************************************************************
	// <summary>
	// Unity::Awake
	// Awake
	// </summary>
	//*************************************************************************
	private void Awake()
	{
		// The pair arrays must exist before any icon method runs; the order of the loops below
		// also fixes the order of voiceChatObjs_.
		voiceChatObjs_mic_mute_ = new GameObject[] { icon_mic_mute, space_mic_mute };
		voiceChatObjs_mic_mute2_ = new GameObject[] { icon_mic_mute2, space_mic_mute2 };
		voiceChatObjs_mic_mute3_ = new GameObject[] { icon_mic_mute3, space_mic_mute3 };
		voiceChatObjs_mic_same_ = new GameObject[] { icon_mic_same, space_mic_same };
		voiceChatObjs_mic_other_ = new GameObject[] { icon_mic_other, space_mic_other };
		voiceChatObjs_private_ = new GameObject[] { icon_private, space_private };
		voiceChatObjs_loudspeaker_ = new GameObject[] { icon_loudspeaker, space_loudspeaker };
		voiceChatObjs_heaetTak_ = new GameObject[] { icon_heaetTak, space_heaetTak };

		foreach (GameObject obj in voiceChatObjs_mic_mute_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_mic_mute2_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_mic_mute3_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_mic_same_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_mic_other_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_private_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_loudspeaker_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		foreach (GameObject obj in voiceChatObjs_heaetTak_)
		{
			this.voiceChatObjs_.Add(obj);
			obj.SetActive(false);
		}

		if (voiceChatVolume != null)
		{
			// The bar's X scale is its fill fraction from 0 to 1, so it starts empty.
			voiceChatVolume.transform.localScale = new Vector3(0.0f, 1.0f, 1.0f);
		}

		// Every info state starts Unacquired, so icons stay hidden until SetVoiceChatInfo and
		// SetVoiceChatInfoMicMuted have both been called.
		voiceChatIconActive_ = false;
		this.infoState_ = InfoState.Unacquired;
		this.infoMicMutedState_ = InfoState.Unacquired;
		this.infoCamMutedState_ = InfoState.Unacquired;
		this.infoCamFlipState_ = InfoState.Unacquired;
		this.infoCamResolutionState_ = InfoState.Unacquired;

		voiceChatInfo_.userBaseInfoDisplayController = userBaseInfoDisplayController;
	}

	private void Start()
    {
		// Hides all icons again at Start; setting FacePictureEnabled for the Pike project changes
		// a static AppConfig value, so it affects every plate.
		this.SetVoiceChatIconInactive();

		// Pike ではフェイスをオフ
		if (AppConfig.projectId == AppConfig.ProjectId.Pike)
		{
			AppConfig.FacePictureEnabled = false;
		}
	}

	//*************************************************************************
	// <summary>
	// Unity::Update
	// 更新
	// </summary>
	//*************************************************************************
	private void Update()
	{
        // The volume-bar block only runs when a bar object is assigned.
        if (voiceChatVolume != null && voiceChatInfo_ != null)
        {
            // A muted mic collapses the bar in all axes and clears the receive flag, which hides
            // the bar frame below in the same frame.
            if (voiceChatInfo_.isMicMuted)
			{
				voiceChatVolume.transform.localScale = Vector3.zero;
				voiceChatInfo_.isExistRecvBuffer = false;
			}
			else
            {
				float audioEnergy;
				// For the local player, any positive energy from the own microphone marks audio as
				// present and re-arms the one-second hold; e.g. if energy drops to zero at time t,
				// the flag stays true until about t+1 s.
				if (this.isSelfPlayer)
                {
					audioEnergy = SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergySelf();

					// The countdown runs before the energy test, so a frame that still has energy
					// simply re-arms the timer after it ticks.
					if (this.existRecvBufferCheckTimer_ > 0.0f)
                    {
						this.existRecvBufferCheckTimer_ -= Time.deltaTime;
						if (this.existRecvBufferCheckTimer_ <= 0.0f)
						{
							voiceChatInfo_.isExistRecvBuffer = false;
						}
					}
					if (audioEnergy > 0.0f)
					{
						// The start time is recorded only on the rising edge, when the flag goes
						// from false to true.
						if (!voiceChatInfo_.isExistRecvBuffer)
						{
							voiceChatInfo_.recvBufferStartTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
						}

						voiceChatInfo_.isExistRecvBuffer = true;
						this.existRecvBufferCheckTimer_ = ExistRecvBufferCheckTime;
					}
				}
				else if (voiceChatInfo_.isExistChannelParticipant)
                {
					// For another player who is in the channel, energy is queried per connection
					// type and the controller's uuid.
					audioEnergy = SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergy(voiceChatInfo_.primary_connectionType, userBaseInfoDisplayController.uuid);

					if (this.existRecvBufferCheckTimer_ > 0.0f)
					{
						this.existRecvBufferCheckTimer_ -= Time.deltaTime;
						if (this.existRecvBufferCheckTimer_ <= 0.0f)
						{
							voiceChatInfo_.isExistRecvBuffer = false;
						}
					}
					if (audioEnergy > 0.0f)
					{
						// Positive energy alone is not taken as received audio; the engine's
						// members are searched for the one whose appUserIntId equals the uuid's
						// hash cast to uint, and that member's receive buffer decides the flag. If
						// no member matches, the flag and timer are left unchanged this frame.
						mmvv.MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(voiceChatInfo_.primary_connectionType);
                        if (mmvvEngine != null)
                        {
							uint uuidInt = (uint)userBaseInfoDisplayController.uuid.GetHashCode();
							foreach (mmvv.RoomMember member in mmvvEngine.members)
                            {
								if (member.appUserIntId == uuidInt)
                                {
									bool isExistRecvBuffer = mmvvEngine.IsExistRecvBuffer(member.userId);
									// Both the start time and the list re-sort request happen only
									// when the flag turns on, not on every frame while audio
									// continues.
									if (!voiceChatInfo_.isExistRecvBuffer && isExistRecvBuffer)
									{
										voiceChatInfo_.recvBufferStartTime = SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
										// 最普通の通話、もしくはエリア会話時に声が聞こえ始めた時君のリストのソートを最新にする. 送信のみは対象外.
										if (voiceChatInfo_.primary_connectionType == MMVVServiceManager.ConnectionType.Normal ||
											voiceChatInfo_.primary_connectionType == MMVVServiceManager.ConnectionType.PrivateArea)
										{
											SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.forceUpdateUserList = true;
										}
									}
									voiceChatInfo_.isExistRecvBuffer = isExistRecvBuffer;
									this.existRecvBufferCheckTimer_ = ExistRecvBufferCheckTime;

									break;
                                }
                            }
						}

						// Re-arms the energy hold and remembers this reading for the decay used
						// when later readings are zero.
						this.audioEnergyCheckTimer_ = AudioEnergyCheckTime;
						this.audioEnergy_ = audioEnergy;
					}
					else
                    {
						// With zero energy the stored value halves every frame, so the bar shrinks
						// smoothly, e.g. 0.8, 0.4, 0.2; once the 0.5 s hold runs out, the value is
						// set to zero before halving.
						if (this.audioEnergyCheckTimer_ > 0.0f)
						{
							this.audioEnergyCheckTimer_ -= Time.deltaTime;
							if (this.audioEnergyCheckTimer_ <= 0.0f)
							{
								this.audioEnergy_ = 0.0f;
							}
						}

						this.audioEnergy_ *= 0.5f;
						audioEnergy = this.audioEnergy_;
					}
				}
				else
                {
					// A player who is not a channel participant shows an empty bar and no received
					// audio.
					audioEnergy = 0.0f;
					voiceChatInfo_.isExistRecvBuffer = false;
				}

				// Energy outside 0 to 1 is clamped, e.g. 1.7 gives a full bar and a negative value
				// an empty one.
				float scaleX = Mathf.Clamp(audioEnergy, 0.0f, 1.0f);
				voiceChatVolume.transform.localScale = new Vector3(scaleX, 1.0f, 1.0f);
			}

			// The frame behind the bar is shown only while received audio is present; the
			// activeSelf checks avoid calling SetActive when nothing changes.
			if (voiceChatInfo_.isExistRecvBuffer)
			{
				if (!this.voiceChatVolumeFrame.activeSelf)
                {
					this.voiceChatVolumeFrame.SetActive(true);
				}
			}
			else
            {
				if (this.voiceChatVolumeFrame.activeSelf)
				{
					this.voiceChatVolumeFrame.SetActive(false);
				}
			}
			
		}

		// The timer starts at zero, so the first enabled frame runs the check; afterwards a change
		// in the loaded state or the distance is picked up within about a second.
		if (AppConfig.FacePictureEnabled)
		{
			this.facePictureValidDistanceCheckTimer_ -= Time.deltaTime;
			if (this.facePictureValidDistanceCheckTimer_ <= 0.0f)
			{
				this.facePictureValidDistanceCheckTimer_ = FacePictureValidDistanceCheckTime;

				bool active = false;
				if (namePlate)
				{
					active = namePlate.gameObject.activeSelf;
				}

				this.SetFacePictureActive(active);
			}
		}
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報を作成.
	// </summary> 
	//*************************************************************************
	public void CreateVoiceChatInfo(string character_uuid, bool isParallelStaff)
	{
		// The plate counts as the self player's when the uuid matches the logged-in character, and
		// the info is registered with VoiceChatInfoManager under that uuid.
		voiceChatInfo_.isSelfPlayer = (character_uuid == SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
		voiceChatInfo_.isParallelStaff = isParallelStaff;
		SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.AddVoiceChatInfo(character_uuid, voiceChatInfo_);
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatInfo(UserInfoManager.VoiceChatMode voiceChatMode, 
		string channelId, 
		MMVVServiceManager.ConnectionType primary_connectionType = MMVVServiceManager.ConnectionType.None, MMVVServiceManager.ConnectionType secondary_connectionType = MMVVServiceManager.ConnectionType.None)
	{
		// Evaluated before the mode is overwritten, so it compares the old mode with the new one:
		// Loudspeaker to Normal gives true, while Normal to Loudspeaker or Loudspeaker to
		// Loudspeaker gives false.
		bool isLoudspeaker = (voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker && voiceChatInfo_.voiceChatMode != voiceChatMode);

		this.channelId_ = channelId;

		voiceChatInfo_.voiceChatMode = voiceChatMode;
		voiceChatInfo_.primary_connectionType = primary_connectionType;
		voiceChatInfo_.secondary_connectionType = secondary_connectionType;

		// Together with infoMicMutedState_, this completes the precondition for drawing the status
		// icons; the icons themselves are not refreshed here.
		this.infoState_ = InfoState.Acquired;

		// 拡声器モードになったので、同一チャンネルユーザー数を数え直す
		if (isLoudspeaker)
        {
			// Asks VoiceChatInfoManager to rebuild its user list with the flag set to true.
			SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.UpdateUserList(true);
		}
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報ミュート状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatInfoMicMuted(bool muted)
    {
		// Like the other setters, this only stores the state; the icons change on the next
		// SetVoiceChatIconActive call.
		voiceChatInfo_.isMicMuted = muted;
		this.infoMicMutedState_ = InfoState.Acquired;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報カメラON/OFF状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatInfoCamMuted(bool muted)
	{
		voiceChatInfo_.isCamMuted = muted;
		// The camera states are recorded, but the icon selection in this class does not depend on
		// them.
		this.infoCamMutedState_ = InfoState.Acquired;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報カメラ反転状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatInfoCamFlip(bool flipH, bool flipV)
	{
		voiceChatInfo_.isCamFlipH = flipH;
		voiceChatInfo_.isCamFlipV = flipV;
		this.infoCamFlipState_ = InfoState.Acquired;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネル情報カメラ解像度設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatInfoCamResolution(int w, int h)
	{
		voiceChatInfo_.camResolutionWidth = w;
		voiceChatInfo_.camResolutionHeight = h;
		this.infoCamResolutionState_ = InfoState.Acquired;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// コミュニケーター表情設定.
	// </summary> 
	//*************************************************************************
	public void SetCommunicatorHeartId(HeartId heartId)
	{
		// Takes effect on the next call to the parameterless SetVoiceChatIconActive.
		this.heartId_ = heartId;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネルアイコンアクティブ状態取得.
	// </summary> 
	//*************************************************************************
	public bool IsVoiceChatIconActive()
	{
		return voiceChatIconActive_;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネルアイコンアクティブ状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatIconActive(bool active)
	{
		// Without a uuid, the request is ignored completely and voiceChatIconActive_ keeps its
		// previous value.
		if (string.IsNullOrEmpty(this.userBaseInfoDisplayController.uuid))
		{
			return;
		}

		// A plate hidden anywhere in its hierarchy treats every request as off.
		if (!this.namePlate.gameObject.activeInHierarchy)
		{
			active = false;
		}

		if (active)
		{
			voiceChatIconActive_ = true;

			// The flag is set even when info is still missing; in that case the icons are drawn
			// only by a later call to the parameterless overload.
			if (this.infoState_ == InfoState.Acquired && this.infoMicMutedState_ == InfoState.Acquired)
			{
				this.SetVoiceChatIconActive();
			}
		}
		else
        {
			// Icons are hidden only on a change from on to off, so repeated off requests do
			// nothing.
			if (voiceChatIconActive_)
            {
				voiceChatIconActive_ = false;
				this.SetVoiceChatIconInactive();
			}
		}
	}

	// アクティブにするボイスチャットアイコンを指定する
	private void SetVoiceChatIconActive(List<GameObject> _activeObjects)
	{
		// Makes exactly the given objects visible among voiceChatObjs_; a null or empty list hides
		// them all. Objects that are not in voiceChatObjs_ are still switched on.
		if (_activeObjects == null)
		{
			_activeObjects = new List<GameObject>();
		}

		// _activeObjects を HashSet にする
		var activeObjects = new HashSet<GameObject>(_activeObjects);

		// voiceChatObjs_ から _activeObjects に含まれないものを取得する
		var exceptActiveObjs = voiceChatObjs_.Where(o => !activeObjects.Contains(o));

		// 一つでも次の条件に合致したらアイコン表示を更新する
		// - _activeObjects に含まれるものの中で非アクティブなものが存在する
		// - _activeObjects に含まれないもの中で、アクティブなものが存在する
		if (
				activeObjects.Any(o => !o.activeSelf) ||    // _activeObjects に含まれるものの中で非アクティブなものが存在する
				exceptActiveObjs.Any(o => o.activeSelf)     // _activeObjects に含まれないもの中で、アクティブなものが存在する
			)
		{
			// アイコン表示を更新する

			foreach (var obj in activeObjects)
			{
				if (!obj.activeSelf)
				{
					obj.SetActive(true);
				}
			}
			foreach (var obj in exceptActiveObjs)
			{
				if (obj.activeSelf)
				{
					obj.SetActive(false);
				}
			}
		}
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネルアイコンアクティブ状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatIconActive()
    {
		if (!voiceChatIconActive_)
        {
			return;
		}

		// The talk icon is chosen first, so it still shows while the voice-chat info is
		// incomplete.
		var activeObjects = new List<GameObject>();
        
        if (this.heartId_ == HeartId.Talk)
		{
			activeObjects.AddRange(voiceChatObjs_heaetTak_);
		}

		if (this.infoState_ != InfoState.Acquired || this.infoMicMutedState_ != InfoState.Acquired)
		{
			this.SetVoiceChatIconActive(activeObjects);
			return;
		}

		// These values describe the local user's own mode, channel and 3D-voice setting, while
		// voiceChatInfo_ holds this plate's player; the selection combines the two.
		UserInfoManager.VoiceChatMode voiceChatMode = SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatMode();
		string channelName = SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatChannelName();
		bool disable3dVoiceChat = SingletonMonoBehaviour<MMVVServiceManager>.Instance.is3dVoiceDisabled;
		GameObject[] objs = null;

		// Local player in a channel: muted gives mute3 in Loudspeaker mode and mute otherwise;
		// unmuted gives loudspeaker or same. If the local mode is Normal and 3D voice is disabled,
		// this is overridden to mute2 or other. Without a channel, the result is mute2 or other.
		if (isSelfPlayer)
		{
            if (!string.IsNullOrEmpty(channelName))
            {
				// 通常会話以外がONの時
				if (this.voiceChatInfo_.isMicMuted)
				{
					if (this.voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
					{
						objs = voiceChatObjs_mic_mute3_;
					}
					else
					{
						objs = voiceChatObjs_mic_mute_;
					}
				}
				else
                {
					if (this.voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
					{
						objs = voiceChatObjs_loudspeaker_;
					}
					else
					{
						objs = voiceChatObjs_mic_same_;
					}
				}

				// 通常会話モードで、プライベートエリア以外の時
				if (voiceChatMode == UserInfoManager.VoiceChatMode.Normal)
                {
					if (disable3dVoiceChat)
                    {
						if (this.voiceChatInfo_.isMicMuted)
						{
							objs = voiceChatObjs_mic_mute2_;
						}
						else
						{
							objs = voiceChatObjs_mic_other_;
						}
					}
				}
			}
			else
            {
				// 通常会話以外がOFFの時
				if (this.voiceChatInfo_.isMicMuted)
				{
					objs = voiceChatObjs_mic_mute2_;
				}
				else
                {
					objs = voiceChatObjs_mic_other_;
				}
			}
		}
		else
        {
			// Other players use the same table, keyed on whether they are in the local user's
			// channel instead of whether a channel name exists.
			if (this.voiceChatInfo_.isExistChannelParticipant)
            {
				if (this.voiceChatInfo_.isMicMuted)
				{
					if (this.voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
					{
						objs = voiceChatObjs_mic_mute3_;
					}
					else
					{
						objs = voiceChatObjs_mic_mute_;
					}
				}
				else
                {
					if (this.voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Loudspeaker)
					{
						objs = voiceChatObjs_loudspeaker_;
					}
					else
					{
						objs = voiceChatObjs_mic_same_;
					}
				}

                // 通常会話モードで、プライベートエリア以外の時
                if (voiceChatMode == UserInfoManager.VoiceChatMode.Normal)
                {
                    if (disable3dVoiceChat)
                    {
                        if (this.voiceChatInfo_.isMicMuted)
                        {
                            objs = voiceChatObjs_mic_mute2_;
                        }
                        else
                        {
                            objs = voiceChatObjs_mic_other_;
                        }
                    }
                }
            }
			else
            {
				if (this.voiceChatInfo_.isMicMuted)
				{
					objs = voiceChatObjs_mic_mute2_;
				}
				else
                {
					objs = voiceChatObjs_mic_other_;
				}
			}
		}

		// Every branch above assigns objs, so one status pair is always added.
		activeObjects.AddRange(objs);

		// プライベート会話モードになったら「プライベート」を付加アイコンに表示する
		if (this.voiceChatInfo_.voiceChatMode == UserInfoManager.VoiceChatMode.Private)
		{
			// The private pair is added in addition to the status pair, so both show at once.
			activeObjects.AddRange(this.voiceChatObjs_private_);
		}

		this.SetVoiceChatIconActive(activeObjects);
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネルアイコンアクティブ状態設定.
	// </summary> 
	//*************************************************************************
	public void SetVoiceChatIconInactive()
    {
		// Hides every icon but leaves voiceChatIconActive_ as it is.
		foreach (GameObject obj in this.voiceChatObjs_)
        {
			obj.SetActive(false);
		}
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// グループチャンネルアイコンアクティブ状態設定.
	// </summary> 
	//*************************************************************************
	public bool GetMicIconActive()
	{
		// Reports only the first mute icon, not the mute2 or mute3 variants.
		return icon_mic_mute.activeSelf;
	}

	//*************************************************************************
	// <summary>
	// [public]NamePlate
	// ネームフレーム状態設定.
	// </summary> 
	//*************************************************************************
	public void SetNameFrameActive(bool active)
	{
		if (nameFrame)
		{
			nameFrame.gameObject.SetActive(active);
		}
	}

	//*************************************************************************
	// <summary>
	// ネームプレート表示アクティブ更新.
	// </summary>
	//*************************************************************************
	public bool IsNamePlateActive()
	{
		// True when the plate itself is shown; otherwise true only when face pictures are enabled
		// and this uuid's picture is loaded and visible. A missing plate image gives false.
		if (namePlate)
		{
			// ネームプレートがアクティブならTrue.
			if (namePlate.gameObject.activeSelf)
			{
				return true;
			}

			if (AppConfig.FacePictureEnabled)
			{
				// フェイスピクチャがロード済で表示中ならTrue.
				if (FacePictureLoader.Instance.IsLoaded(this.userBaseInfoDisplayController.uuid))
				{
					if (facePicture && facePicture.gameObject.activeSelf)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	//*************************************************************************
	// <summary>
	// プレイヤーのネームプレートに関連する情報をセットする.
	// </summary>
	//*************************************************************************
	public void SetPlayerNamePlateDataInfo()
    {
		// The order matters: the info is registered first, its flags are cleared, then
		// SetVoiceChatInfo and SetVoiceChatInfoMicMuted mark both states Acquired so the icons can
		// be drawn.
		this.isSelfPlayer = true;

		string character_uuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
		bool isParallelStaff = SingletonMonoBehaviour<RoomInfoManager>.Instance.IsParallelStaff(character_uuid);
		this.CreateVoiceChatInfo(character_uuid, isParallelStaff);
		this.voiceChatInfo_.isExistChannelParticipant = false;
		this.voiceChatInfo_.isExistRecvBuffer = false;
		this.SetName(
			SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountName,
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid);
		SetCommentText(SingletonMonoBehaviour<UserInfoManager>.Instance.myProfileData.accountComment);
		// The currently transmitting connection becomes the primary type, and the one peeked from
		// the transmitting stack becomes the secondary.
		MMVVServiceManager.ConnectionType stackActiveConnectionType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
		MMVVServiceManager.ConnectionType stackBeforeConnectionType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
		this.SetVoiceChatInfo(
			SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatMode(),
			SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatChannelId(),
			stackActiveConnectionType, stackBeforeConnectionType);
		SetVoiceChatInfoMicMuted(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレート表示状態設定.
	// </summary>
	//*************************************************************************
	public void SetNamePlateActive(bool active, bool force = false)
	{
		// 一時的に間引かれてるかのチェック
		if (this.otherPlayer != null && !this.otherPlayer.inDisplayRange)
		{
			// Another player outside the display range is hidden unless force is set; force does
			// not override the same check in the face and web-camera methods.
			if (!force)
			{
				active = false;
			}
		}

		if (namePlate)
		{
			if (namePlate.gameObject.activeSelf != active)
			{
				namePlate.gameObject.SetActive(active);
			}
			if (voiceChatVolume)
			{
				// The volume bar's parent is switched together with the plate.
				voiceChatVolume.transform.parent.gameObject.SetActive(active);
			}
			// SetWebCameraActive must run before the comment-plate choice below, because that
			// choice reads the web camera's resulting visibility.
			this.SetFacePictureActive(active);
			this.SetWebCameraActive(active);
			if (this.webCamera != null && this.webCamera.gameObject.activeSelf)
			{
				if (this.commentPlate1 != null && this.commentPlate1.gameObject.activeSelf)
				{
					this.commentPlate1.gameObject.SetActive(false);
				}
				if (this.commentPlate2 != null && this.commentPlate2.gameObject.activeSelf != (this.isComment && active))
				{
					this.commentPlate2.gameObject.SetActive(this.isComment && active);
				}
			}
			else
            {
				if (this.commentPlate1 != null && this.commentPlate1.gameObject.activeSelf != (this.isComment && active))
				{
					this.commentPlate1.gameObject.SetActive(this.isComment && active);
				}
				if (this.commentPlate2 != null && this.commentPlate2.gameObject.activeSelf)
				{
					this.commentPlate2.gameObject.SetActive(false);
				}
			}
		}
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレートフェイス表示状態設定.
	// </summary>
	//*************************************************************************
	public void SetFacePictureActive(bool active)
	{
		// Culling or a disabled feature turns the picture off regardless of the request.
		if (this.otherPlayer != null && !this.otherPlayer.inDisplayRange)
		{
			active = false;
		}

		if (!AppConfig.FacePictureEnabled)
		{
			active = false;
		}

		if (namePlate && facePicture)
		{
			bool bActive = false;
			// The picture is shown only once it is loaded for this uuid; for other players it also
			// needs a distance below 3.0, e.g. 2.5 shows it and exactly 3.0 hides it.
			if (FacePictureLoader.Instance.IsLoaded(this.userBaseInfoDisplayController.uuid))
            {
				if (this.otherPlayer != null)
                {
					bActive = (otherPlayer.distance < FacePictureValidDistance) ? active : false;
				}
				else
                {
					bActive = active;
				}
			}
			if (facePicture.gameObject.activeSelf != bActive)
			{
				facePicture.gameObject.SetActive(bActive);
			}
		}
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレートフェイス表示状態設定.
	// </summary>
	//*************************************************************************
	public void SetWebCameraActive(bool active)
	{
		if (this.otherPlayer != null && !this.otherPlayer.inDisplayRange)
		{
			active = false;
		}

		// As a result, bActive ends up false on every path below; the distance and service checks
		// can only keep it false.
		active = false;     // 映像は当面、設定項目が追加されるまでは映像なしで固定で稼働させる

		if (namePlate && webCamera)
		{
			bool bActive = active;
			if (this.otherPlayer != null)
			{
				bActive = (otherPlayer.distance < WebCameraValidDistance) ? active : false;
			}
			// Asks ImageDistributionServiceManager whether chat web-camera use is enabled; if not,
			// the image is hidden.
			if (!SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamEnabled())
            {
				bActive = false;
			}
			if (webCamera.gameObject.activeSelf != bActive)
			{
				webCamera.gameObject.SetActive(bActive);
			}
		}
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレート表示状態設定.
	// </summary>
	//*************************************************************************
	public void SetCommentText(string comment)
	{
		// Only the empty string counts as no comment; in that case the texts keep their old
		// content but the plates stay hidden through isComment.
		this.isComment = (comment != "");
		if (this.isComment)
		{
			if (this.commentText1 != null)
			{
				this.commentText1.text = comment;
			}
			if (this.commentText2 != null)
			{
				this.commentText2.text = comment;
			}
		}
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレート表示の名前を設定
	// </summary>
	//*************************************************************************
	public void SetName(string name, string uuid)
	{
		// The uuid given here becomes the controller's uuid, which the face-picture and audio
		// lookups on this plate use.
		userBaseInfoDisplayController.Setup(name, uuid);
	}

	//*************************************************************************
	// [public]NamePlate
	// ネームプレート表示の名前を取得
	// </summary>
	//*************************************************************************
	public string GetName()
	{
		return userBaseInfoDisplayController.name;
	}

	//*************************************************************************
	// <summary>
	//	プレイヤー表示名を取得.
	// </summary>
	//*************************************************************************
	private IEnumerator GetPlateName()
	{
        // A coroutine that waits two seconds, then requests room/user_list for the joined room and
        // only logs whether the result was OK; the response is not otherwise applied.
        yield return new WaitForSeconds(2.0f);
        var request_data = RoomUserListContainer.GetRequestData(
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);

		SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
			"room/user_list",
			WebRequestManager.ReceiveType.Json,
			request_data,
			() =>
			{
				// The callback reads the response from the manager's JsonText after the request
				// completes.
				var response_data = RoomUserListContainer.GetResponse(
					SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

				if (response_data.__bas.result == "OK")
				{
					Debug.Log("web api room/user_list success." +
						" character_uuid:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid +
						" room_name:" + SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
				}
				else
				{
					Debug.Log("ルームプレイヤー情報取得に失敗:"
						+ SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomName);
				}
			});
	}

}
}
