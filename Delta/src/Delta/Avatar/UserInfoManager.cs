/*
 * Keeps the local user's session-wide data in a singleton that survives scene loads: login and
 * room info, avatar references, profile and emote data, ping figures and room authority.
 * SetupAvatar wires up the local avatar's animation manager, layers, AvatarParameter and camera.
 * After that, the animation helpers act on AvatarInfo.AvatarParameter and return quietly while it
 * is missing. UserAuthorityUpdate derives userRoomAuthority from character ids or the room's staff
 * list. The voice chat helpers read MMVVServiceManager to build the mode and channel that
 * SendVoiceChatState sends by RPC and stores on a MunObjSync.
 */
using System.Linq;
using Delta.Avatar.Animation;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Avatar
{
	/// <summary>
	/// ユーザー情報管理クラス
	/// </summary>
	public class UserInfoManager : SingletonMonoBehaviour<UserInfoManager> {
		// Scripts

		// Constants

		// Variables

		[Header("XRCloud利用規約")]
		[SerializeField]
		private TermsOfUse xrCloudTermsOfUse = new TermsOfUse();

		[Header("Life利用規約")]
		[SerializeField]
		private TermsOfUse lifeTermsOfUse = new TermsOfUse();

		[Header("Pike利用規約")]
		[SerializeField]
		private TermsOfUse pikeTermsOfUse = new TermsOfUse();

		[Header("プレイヤーのアンケート情報")]
		public string userQuestionnaire = "";

		[Header("アンケート情報取得時のイベントID")]
		public int getQuestionnaireEventID = -1;

		public string LoginWorldUuid = "";

		public TermsOfUse getXrCloudTermsOfUse {
			get {
				return xrCloudTermsOfUse;
			}
		}

		public TermsOfUse getLifeTermsOfUse {
			get {
				return lifeTermsOfUse;
			}
		}

		public TermsOfUse getPikeTermsOfUse {
			get {
				return pikeTermsOfUse;
			}
		}

		// ユーザー情報を格納するクラス
		public UserInfomation UserInfo { get; private set; }

		// アバター情報を格納するクラス
		public AvatarInfomation AvatarInfo { get; private set; }

		//マイプロフィールページ開始時
		public MyProfileData myProfileData { get; private set; }


		//マイプロフィールページ表示data
		public EmoteShortcutInfo myEmoteInfo { get; private set; }


		// IW_AuthorityTypeを使って自身のAuthority取得
		public IwSdk.Common.Constant.IW_AuthorityType userRoomAuthority;

		private ErrorPopup errorPopup;

		// チケット情報
		private EventTicketInfo eventTicketInfo_ = new EventTicketInfo();

		public EventTicketInfo eventTicketInfo {
			get {
				return eventTicketInfo_;
			}
			set {
				eventTicketInfo_ = value;
			}
		}

		// Pingを取得するIWClient
		public float Ping1;            // 表示用
		/// <summary>
		/// Average of the ping samples over a window of just over five seconds, updated only when
		/// the window closes; Ping1 is always the latest sample.
		/// </summary>
		public float Ping2;            // 遅延判定用
		/// <summary>
		/// Running sum, elapsed time and sample count for the current window; all three reset
		/// together when Ping2 is published.
		/// </summary>
		private float pintbuf = 0;
		private float pinttimer = 0;
		private int count = 0;

		// Communicator
		public Communicator communicator { get; private set; } = null;

		private const string PLAYER_LAYER = "Delta_Player";
		private const string INVISIBLE_PLAYER_LAYER = "Delta_PlayerInvisible";

		private const int ROLE_HOST = 1;
		private const int ROLE_GUEST = 2;

		public bool isWorldCheck { get; set; } = false;

		public bool isRegistrationUpdate = false; // 登録情報フラグ
		public bool isRegistered = false; // 登録完了フラグ
		public bool isLoginFailed = false;

		// dkoshienの質問情報。不定期に受け取る場合があるので用意
		public QuestionPostContainer.QuestionData dkoshienData { get; set; } = null;

		// ビジネスステータス情報。不定期に受け取る場合があるので用意
		public ProfileDetailData bussinessData { get; set; } = null;

		/// <summary>
		/// The window is timed with Time.deltaTime, so this must run every frame to measure real
		/// time. count is raised before the division, so it is at least 1 there. Example: 301
		/// frames push pinttimer past 5.0; if their pings sum to 15050, Ping2 = 15050 / 301 = 50.
		/// </summary>
		public void UpdatePing()
		{
			Ping1 = (float)IWClient.Instance.Ping;
			pintbuf += (float)IWClient.Instance.Ping;
			count++;

			pinttimer += Time.deltaTime;
			if (5.0f < pinttimer) {
				Ping2 = pintbuf / count;
				pintbuf = 0;
				pinttimer = 0;
				count = 0;
			}
		}

		/// <summary>
		/// These objects are created here rather than in field initialisers, so AvatarInfo and
		/// UserInfo stay null until Start runs; the AvatarInfo null guards below cover that window.
		/// </summary>
		private void Start() {
			userRoomAuthority = IwSdk.Common.Constant.IW_AuthorityType.GUEST;//ルバーCでは、比較のためにデフォルトでゲスト権限を持たせておく

			// 各クラスの生成
			AvatarInfo = new AvatarInfomation();

			UserInfo = new UserInfomation();

			myProfileData = new MyProfileData();

			communicator = new Communicator();

			//所属するルーム・ユーザーの情報は、シーンをまたいで表示するので、シーンが遷移しても保持されるように
			DontDestroyOnLoad(this);
		}

		/// <summary>
		/// 自身のアバター制御用の情報を取得する
		/// </summary>
		public void SetupAvatar(GameObject avatar)
		{
			if (avatar == null)
			{
				return;
			}

			// ================
			// AnimationManager
			// ================
			if (!avatar.GetComponent<AnimationManager>())
			{
				avatar.AddComponent<AnimationManager>();
			}
			SetAvatarInfo(avatar);

			// ==========
			// レイヤー設定
			// ==========
			foreach (var obj in avatar.transform.parent.GetComponentsInChildren<Transform>())
			{
				if (UserInfo.InvisibleAvatar)
				{
					obj.gameObject.layer = LayerMask.NameToLayer(INVISIBLE_PLAYER_LAYER);
				}
				else
				{
					obj.gameObject.layer = LayerMask.NameToLayer(PLAYER_LAYER);
				}
			}

			// =======================
			// アバターパラメータを取得
			// =======================
			// アバターコンポーネントを取得し、なければ追加
			var avatarParam = avatar.GetComponent<AvatarParameter>();
			// Initialize runs on every call, also on an AvatarParameter that already existed, and
			// before the camera is set.
			if (avatarParam == null) avatarParam = avatar.AddComponent<AvatarParameter>();
			avatarParam.Initialize();
			avatarParam.SetCamera(DeviceTypeManager.Instance.Camera_.transform);

			AvatarInfo.AvatarParameter = avatar.GetComponent<AvatarParameter>();

			MoveController.Instance.SetCameraAvatarCustom();

			var ikCon = avatarParam.IKController;
			if (ikCon != null)
			{
				ikCon.updateFootPos = true;
			}
		}

		/// <summary>
		/// アバターの情報を設定
		/// </summary>
		public void SetAvatarInfo(GameObject avatar)
		{
			// Does nothing before Start has created AvatarInfo; AvatarParameter is left alone here
			// and is filled in by SetupAvatar.
			if (AvatarInfo == null)
			{
				return;
			}
			AvatarInfo.Avatar = avatar;
			AvatarInfo.AvatarCustom = avatar.GetComponent<IwSdk.Component.Gimmick.Avatar.IW_AvatarCustom>();
		}

		/// <summary>
		/// アバター情報のリセット
		/// </summary>
		public void ResetAvatarInfo()
		{
			// Destroys the avatar GameObject and clears all three references, so IsAvatarParam and
			// IsAvatarCustom return false afterwards.
			if (AvatarInfo == null)
			{
				return;
			}
			Destroy(AvatarInfo.Avatar);

			AvatarInfo.Avatar = null;

			AvatarInfo.AvatarParameter = null;

			AvatarInfo.AvatarCustom = null;
		}

		/// <summary>
		/// 特定のモーションパラメーターの値を設定
		/// </summary>
		public void SetAnimationParameter(AnimationParameter param, object value = null)
		{
			// Does nothing until the avatar is set up with an AnimationManager that has a
			// parameter manager.
			if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
			{
				return;
			}

			AnimationParameterManager paramManager = AvatarInfo.AvatarParameter.AnimationManager?.AnimationParamMgr;
			if (paramManager == null)
			{
				return;
			}
			paramManager.SetAnimationParameter(param, value);
		}

		/// <summary>
		/// アニメーションとプレイヤーリストを同期
		/// </summary>
		public void SetAnimationParameterSync(AnimationParameter param, object value = null)
		{
			// Applies the value locally first, then sends it to NetworkPlayerManager as
			// one-element arrays; the send happens even when the local apply returned early.
			SetAnimationParameter(param, value);

			var param_array = new AnimationParameter[] { param, };
			var value_array = new object[] { value, };

			NetworkPlayerManager.Instance.SetMoitonParams(param_array, value_array);
		}

		/// <summary>
		/// タグを元にアイドルアニメーションを設定する
		/// </summary>
		public void PlayIdleAnimation()
		{
			if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
			{
				return;
			}

			if (AvatarInfo.AvatarParameter.AnimationManager)
			{
				AvatarInfo.AvatarParameter.AnimationManager.PlayIdelAnimation();
			}
		}

		/// <summary>
		/// 全てのパラメータを変更
		/// </summary>
		public void ResetAllAnimationParameterValues()
		{
			if (AvatarInfo == null || AvatarInfo.AvatarParameter == null)
			{
				return;
			}

			AnimationParameterManager paramManager = AvatarInfo.AvatarParameter.AnimationManager?.AnimationParamMgr;
			if (paramManager == null)
			{
				return;
			}
			paramManager.ResetParameterValues();
		}

		/// <summary>
		/// AvatarParameterの状態を確認する
		/// </summary>
		public bool IsAvatarParam()
		{
			if (AvatarInfo != null && AvatarInfo.AvatarParameter != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only when IW_AvatarCustom exists and already has a camera transform.
		/// </summary>
		public bool IsAvatarCustom() {
			if (AvatarInfo != null && AvatarInfo.AvatarCustom != null) {
				if(AvatarInfo.AvatarCustom.CameraTransform != null) {
					return true;
				}
			}
			return false;
		}

		public void GetBlockUserListData()
		{
		}

		/// <summary>
		/// マイプロフィールデータ取得
		/// </summary>
		public void GetMyProfileData(UnityEngine.Events.UnityAction callback = null)
		{

			// The callback runs only on an OK result; otherwise an API error popup is built from
			// the response's error and the callback is skipped. A null accountComment becomes an
			// empty string, so readers need no null check.
			var request = MyProfileContainer.GetRequestData();

			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("my/profile", WebRequestManager.ReceiveType.Json,
				request,
				async () =>
				{
					var response = MyProfileContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (response.__bas.result == "OK")
					{
						myProfileData = response.__dat;
						if (myProfileData.accountComment == null)
						{
							myProfileData.accountComment = "";
						}
						callback?.Invoke();
					}
					else
					{
						// ErrorPopupを生成
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}

				}

				);

		}

		/// <summary>
		/// Applies the same accountComment rule as GetMyProfileData; data must not be null.
		/// </summary>
		public void SetMyProfileData(MyProfileData data)
		{
			myProfileData = data;
			if (myProfileData.accountComment == null)
			{
				myProfileData.accountComment = "";
			}
		}

		/// <summary>
		/// 自分のemote情報をデータに保管
		/// </summary>
		public void SetMyEmoteData(EmoteShortcutInfo data)
		{
			myEmoteInfo = data;
		}
		public enum VoiceChatMode { Normal, Private, Loudspeaker, PrivateSpeakArea, }
		/// <summary>
		/// In the VRCloud flow the user is host exactly when the joined room's character id equals
		/// the login character id. Otherwise the first staff entry matching the login character
		/// uuid decides. Priority runs host, cast, exhibitor, then guest; for example, an entry
		/// with role Cast and grade Exhibitor gives MODERATOR.
		/// </summary>
		public void UserAuthorityUpdate() {
			// StaffInfo情報をもとにユーザーの権限を取得
			bool isHost = false;
			bool isSpeaker = false;
			bool isExhibitor = false;

			int myCharacterId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId;
			int joinCharacterId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.characterId;
			if (AppConfig.flowType == AppConfig.FlowType.VRCloud) {
				if (joinCharacterId == myCharacterId) {
					isHost = true;
				}
			} else {
				foreach (StaffInfo staff in SingletonMonoBehaviour<RoomInfoManager>.Instance.staffInfos) {
					if (staff.uuid == this.UserInfo.LoginInfo.characterUuid) {
						if (staff.roleId == StaffInfo.RoleId.Host) {
							isHost = true;
						}
						if (staff.roleId == StaffInfo.RoleId.Cast) {
							isSpeaker = true;
						}
						if (staff.gradeId == StaffInfo.GradeId.Exhibitor) {
							isExhibitor = true;
						}
						break;
					}
				}
			}

			if (isHost) {
				userRoomAuthority = IwSdk.Common.Constant.IW_AuthorityType.ADMIN;
				return;
			}

			if (isSpeaker) {
				userRoomAuthority = IwSdk.Common.Constant.IW_AuthorityType.MODERATOR;
				return;
			}

			if (isExhibitor) {
				userRoomAuthority = IwSdk.Common.Constant.IW_AuthorityType.EXHIBITOR;
				return;
			}

			userRoomAuthority = IwSdk.Common.Constant.IW_AuthorityType.GUEST;
		}

		/// <summary>
		///	音声チャットのモードを返す 
		/// </summary>
		public VoiceChatMode GetVoiceChatMode() {
			// PrivateSpeakAreaだった場合は厳密に取得
			var connectType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
			// Both loudspeaker types map to Loudspeaker, and Normal and PrivateWorld map directly.
			// Any other transmitting type counts as PrivateSpeakArea only while an area chat is
			// active, and as Normal otherwise.
			if(connectType == MMVVServiceManager.ConnectionType.LoudspeakerWorld || connectType == MMVVServiceManager.ConnectionType.LoudspeakerArea) {
				return VoiceChatMode.Loudspeaker;
			} else if(connectType == MMVVServiceManager.ConnectionType.Normal) {
				return VoiceChatMode.Normal;
			} else if(connectType == MMVVServiceManager.ConnectionType.PrivateWorld) {
				return VoiceChatMode.Private;
			} else if(PrivateSpeakArea.PrivateSpeakAreaManager.Instance.GetNowAreaChat()) {
				return VoiceChatMode.PrivateSpeakArea;
			}
			return VoiceChatMode.Normal;
		}

		/// <summary>
		/// 他の参加者の音声チャットルームのIDを返す
		/// </summary>
		public string GetVoiceChatChannelId() {
			// Private uses the private voice chat manager's channel, and Normal uses the Normal
			// engine's room id only while that engine is transmitting. PrivateSpeakArea and
			// Loudspeaker give an empty string.
			string channelId = "";
			VoiceChatMode mode = GetVoiceChatMode();
			if(mode == VoiceChatMode.Private) {
				channelId = SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.channelId;
			} else if(mode == VoiceChatMode.Normal) {
				mmvv.MMVVEngine mmvvEngine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(MMVVServiceManager.ConnectionType.Normal);
				if(mmvvEngine != null && mmvvEngine.IsTransmitting()) {
					channelId = mmvvEngine.appRoomId;
				} else {
					channelId = "";
				}
			} else if(mode == VoiceChatMode.PrivateSpeakArea) {
				channelId = "";
			}
			return channelId;
		}

		/// <summary>
		/// 他の参加者の音声チャットルームのNameを返す
		/// </summary>
		public string GetVoiceChatChannelName() {
			// Takes the room id of whichever engine matches the current transmitting type, unlike
			// the id lookup, and an empty string when there is none.
			string channelName = "";
			var connectType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
			var engine = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMMVVEngine(connectType);
			if(engine != null) {
				return engine.appRoomId;
			}
			return channelName;
		}

		/// <summary>
		/// Defaults to the local player's own synced object. The mode, channel id, current
		/// connection type and first stacked connection type are sent by RPC and also stored
		/// locally on sync, so the remote and local views agree. If no sync object is found,
		/// nothing is sent.
		/// </summary>
		public void SendVoiceChatState(MunObjSync sync = null) {
			// チャットモード送る必要あり
			// チャットチャンネルIDも必要あり
			// MMVV-接続状態 / ミュートかどうか / チャットチャンネル数
			VoiceChatMode vChatMode = GetVoiceChatMode();
			string vChatChannelId = GetVoiceChatChannelId();
			bool UserIsMute = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute();

			if(sync == null) {
				sync = NetworkPlayerManager.Instance.SelfAvatar;
			}

			var nowConnectType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
			var firstConnectType = SingletonMonoBehaviour<MMVVServiceManager>.Instance.PeekStackTransmittingConnectionType();
			sync?.RpcSend_VoiceChatState(vChatMode, vChatChannelId, nowConnectType, firstConnectType);
			sync?.SetVoiceChatInfo(vChatMode, vChatChannelId, nowConnectType, firstConnectType);
		}

		/// <summary>
		/// デバック機能が使用可能か
		/// </summary>
		public static bool IsUseDebugFunction() {
			// クリエイター権限では使用可能
			if (AppConfig.flowType == AppConfig.FlowType.VRCloud) {
				return true;
			}

			// ホストまたはアテンド権限では使用可能
			if (RoomInfoManager.HasInstance && HasInstance && Instance.UserInfo != null && Instance.UserInfo.LoginInfo != null) {
				var staff = RoomInfoManager.Instance.GetStaffInfo(Instance.UserInfo.LoginInfo.characterUuid);
				if (staff != null && staff.gradeId != Delta.Network.Container.StaffInfo.GradeId.Guest) {
					return true;
				}
			}

			return false;
		}
	}
}
