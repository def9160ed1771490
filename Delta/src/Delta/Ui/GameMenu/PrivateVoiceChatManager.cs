/*
 * Runs the player's side of private voice chat: sending and answering invitations, joining and
 * leaving a channel through the web API, keeping a list of known participants, and playing join
 * and leave sounds. Entering a channel takes two steps. First a voice/channel/join web request is
 * sent. Only when its status is Join does the success callback mark the state Connected, store the
 * channel id and derived name, and connect voice and image distribution for PrivateWorld.
 * Participant events from the voice service update the member list, participationInfos_ and the
 * sounds only while the stored channel name matches the event's room. Incoming invitations become
 * cloned PrivateVoiceChatInvite views in pvciList, with their data in nodeDataList, and RecvApply
 * must run before SendAccept or SendReject because both read the channel id it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using mmvv;

using Delta.PrivateSpeakArea;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Core.Utility;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Sound;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.Title;
using Delta.Ui.GameMenu.ShareContent;
using Delta.RozettaAPI;
using Delta.SpeechToText;
using ImageDistribution;


namespace Delta.Ui.GameMenu
{
	// プライベートVC管理
	public class PrivateVoiceChatManager : SingletonMonoBehaviour<PrivateVoiceChatManager>
	{
		/// <summary>
		/// Read-only accessors for the invite template, the invite views, the current channel id
		/// and name, the connection state and the invite data; the lists returned are the live
		/// instances, so callers see later additions.
		/// </summary>
		public PrivateVoiceChatInvite getPrivateVoiceChatInvite { get { return privateVoiceChatInvite; } }
		public List<PrivateVoiceChatInvite> getPvciList { get { return pvciList; } }
		public string channelId { get { return channelId_; } }
		public string channelName { get { return channelName_; } }
		public ConnectionState connectionState { get { return connectionState_; } }
		public List<NodeData> getNodeDataList { get { return nodeDataList; } }

		/// <summary>
		/// One known member of the current channel; lookups match on uuid only, so name may stay
		/// empty when room info had none.
		/// </summary>
		public class ParticipationInfo                  // 参加者情報
		{
			public string uuid = "";
			public string name = "";
			public ParticipationInfo(string uuid, string name)
			{
				this.uuid = uuid;
				this.name = name;
			}
		}

		/// <summary>
		/// Template invite view placed in the scene; AddInvite clones it for each received
		/// invitation and uses its parent as the fallback container, and Start initialises it with
		/// null when the voice service exists.
		/// </summary>
		[SerializeField] PrivateVoiceChatInvite privateVoiceChatInvite;

		[Header("PrivateVoiceChatInviteのリスト")]
		[SerializeField] List<PrivateVoiceChatInvite> pvciList = new List<PrivateVoiceChatInvite>();
		/// <summary>
		/// Channel id used with the web API and in RPCs; channelName_ is derived from it by
		/// MakeChannelName and is the name used to connect and to match the roomId of participant
		/// events. Both are set only inside a successful join callback.
		/// </summary>
		private string channelId_ = "";

		private string channelName_ = "";
		/// <summary>
		/// Known channel members, the player included once joined; emptied by Clear and on leaving.
		/// </summary>
		private List<ParticipationInfo> participationInfos_ = new List<ParticipationInfo>();

		// 接続状態
		private ConnectionState connectionState_ = ConnectionState.Disconnected;

		/// <summary>
		/// Sent as the limit with every join request; a full channel comes back as the Check
		/// status.
		/// </summary>
		public const int JoinMax = 10;                  // 最大人数
		/// <summary>
		/// Throttles Update so the reconnect check runs at most once per UpdateTimeSec.
		/// </summary>
		private TimeMeasurer updateTimeMeasurer_ = new TimeMeasurer(false);
		private const float UpdateTimeSec = 3.0f;       // 更新間隔 [s]

		/// <summary>
		/// Set while a join or leave sound is playing and cleared by the audio callbacks, so a
		/// repeated event during playback plays nothing and the opposite sound can stop the other.
		/// </summary>
		private bool isJoinSE = false;
		private bool isLeaveSE = false;

		/// <summary>
		/// Callbacks passed to PlaySound; Start subscribes the flag-reset handlers and OnDestroy
		/// removes them.
		/// </summary>
		private IWAudioPlayer.AudioCallback JoinCallback = null;

		private IWAudioPlayer.AudioCallback LeaveCallback = null;

		/// <summary>
		/// nodeDataList holds the data of each invitation added through AddInvite, in arrival
		/// order.
		/// </summary>
		const int InviteListMax = 100;
		List<NodeData> nodeDataList = new List<NodeData>();

		/// <summary>
		/// Channel id of the last invitation RecvApply accepted for display; SendAccept and
		/// SendReject act on this value, so a newer invitation replaces the one they answer.
		/// </summary>
		string requestChannelId_ = "";


		/// <summary>
		/// Participant events are subscribed only if the voice service singleton already exists at
		/// Start; if it is created later the handlers stay unhooked. The sound callbacks are wired
		/// either way.
		/// </summary>
		private void Start()
		{
			// ボイスチャンネルとのリンク
			if (MMVVServiceManager.HasInstance)
			{
				MMVVServiceManager mmvvServiceManager_ = MMVVServiceManager.Instance;
				if (mmvvServiceManager_ != null)
				{
					mmvvServiceManager_.OnParticipantAddedEvent += OnParticipantAdded;
					mmvvServiceManager_.OnParticipantRemovedEvent += OnParticipantRemoved;
				}

				privateVoiceChatInvite.Initialize(null);
			}

			JoinCallback += IsJoinSeSet;
			LeaveCallback += IsLeaveSeSet;
		}

		private void Update()
		{
			// The body below runs once per 3-second window: frames at 1 s and 2 s return here, and
			// the first frame after 3 s proceeds and restarts the measurer.
			if (!updateTimeMeasurer_.HasPassed(UpdateTimeSec))
			{
				return;
			}

			updateTimeMeasurer_.Reset();

            // 再接続
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && RoomInfoManager.Instance.IsEnteredRoom && MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn && connectionState_ == ConnectionState.Connected)
			{
                // Reconnects only when the player is listed in participationInfos_. If voice is
                // transmitting on Echo, a loudspeaker type, or already PrivateWorld, nothing is
                // done; otherwise voice and image distribution are both connected to channelName_
                // again.
                string character_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
                if (GetParticipationInfo(character_uuid) != null)
                {
                    MMVVServiceManager.ConnectionType connection_type = SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetConnectionTypeOfTransmitting();
                    if (connection_type != MMVVServiceManager.ConnectionType.Echo &&
                        connection_type != MMVVServiceManager.ConnectionType.LoudspeakerWorld &&
                        connection_type != MMVVServiceManager.ConnectionType.LoudspeakerArea &&
                        connection_type != MMVVServiceManager.ConnectionType.PrivateWorld)
                    {
                        SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_, true, null, null, null);

						SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);
                    }
                }
            }
		}

		/// <summary>
		/// Removes the same handlers Start added, so the service no longer calls into this
		/// destroyed object.
		/// </summary>
		private void OnDestroy()
		{
			if (MMVVServiceManager.HasInstance)
			{
				MMVVServiceManager mmvvServiceManager_ = MMVVServiceManager.Instance;
				if (mmvvServiceManager_ != null)
				{
					mmvvServiceManager_.OnParticipantAddedEvent -= OnParticipantAdded;
					mmvvServiceManager_.OnParticipantRemovedEvent -= OnParticipantRemoved;
				}
			}

			JoinCallback -= IsJoinSeSet;
			LeaveCallback -= IsLeaveSeSet;
		}


		// 同ルームの誰かが入室したとき
		private void OnParticipantAdded(string roomId, uint appUserIntId)
		{
			Debug.Log(string.Format("PrivateVoiceChat: OnParticipantAdded: {0}: {1}", roomId, appUserIntId));
			// Events for other rooms, or those arriving while not Connected, are ignored; the list
			// refresh runs even when the newcomer is the player.
			if (connectionState_ == ConnectionState.Connected && channelName_ == roomId)
			{
				UpdatePrivateVoiceChatUserList();

				// Only another user's arrival records them, plays the join sound and notifies
				// shared content, and only if RoomInfoManager can resolve the numeric id.
				if (!IsSelfUUID(appUserIntId))
				{
					RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(appUserIntId);
					if (roomUserinfo != null)
					{
						string name = roomUserinfo?.name ?? "";

						// The uuid check keeps one entry per user when the event repeats.
						if (GetParticipationInfo(roomUserinfo.characterUuid) == null)
						{
							participationInfos_.Add(new ParticipationInfo(roomUserinfo.characterUuid, name));
						}

						// joinSEを出す
						string self_character_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
						// Becomes false once any listed participant is someone other than the
						// player, and only then does the join sound play.
						bool only_self_flg = true;

						if(self_character_uuid != null)
						{
							foreach (ParticipationInfo info in participationInfos_)
							{
								if (info.uuid != self_character_uuid)
								{
									only_self_flg = false;
								}
							}
						}

						if(only_self_flg == false)
						{
							JoinVoiceChannelSE();
						}
						

						// Runs on this manager's coroutine runner, so Unity stops it if this
						// object is destroyed.
						StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.OnOthereUserJoin(roomUserinfo.characterUuid, 1.0f));
					}
				}
			}
		}

		// 同ルームの誰かが退室したとき
		private void OnParticipantRemoved(string roomId, uint appUserIntId)
		{
			Debug.Log(string.Format("PrivateVoiceChat: OnParticipantRemoved: {0}: {1}", roomId, appUserIntId));
			// Same room and state filter as OnParticipantAdded; the list refresh happens before
			// the departing user is removed from participationInfos_.
			if (connectionState_ == ConnectionState.Connected && channelName_ == roomId)
			{
				UpdatePrivateVoiceChatUserList();

				if (!IsSelfUUID(appUserIntId))
				{
					RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(appUserIntId);
					if (roomUserinfo != null)
					{
						// Only the uuid of this temporary entry is used for matching.
						ParticipationInfo targetInfo = new ParticipationInfo(roomUserinfo.characterUuid, roomUserinfo.name);

						foreach (ParticipationInfo info in participationInfos_)
						{
							if (targetInfo.uuid == info.uuid)
							{
								// The break right after Remove is required, because continuing a
								// foreach over a list that was just modified throws
								// InvalidOperationException.
								participationInfos_.Remove(info);
								StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.OnOthereUserLeave(info.uuid, 1.0f));
								break;
							}
						}
					}

					// 離脱SEを鳴らす
					LeaveVoiceChannelSE();

					// webカメラ・配信用の表示を削除
					if (roomUserinfo != null)
					{
						// Runs only when room info was found, while the leave sound above plays
						// even when the lookup fails.
						SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(roomUserinfo.characterUuid, checkUseWebCameraForChat: true);
					}
				}
			}
		}

		// クリア
		public void Clear()
		{
			// Resets membership and state but keeps channelId_, channelName_ and
			// requestChannelId_, and does not disconnect voice or image distribution.
			participationInfos_.Clear();
			connectionState_ = ConnectionState.Disconnected;

            // Invite views are closed only if at least one invite data entry exists; with an empty
            // nodeDataList the views are left as they are, and pvciList itself is not emptied
            // here.
            var list = nodeDataList.FirstOrDefault();
            if (list != null)
            {
                for (int i = 0; i < pvciList.Count; i++)
                {
                    StartCoroutine(pvciList[i].CloseInviteView(5));
                }
                nodeDataList.Clear();
            }
        }

		// プライベートVC申請送信
		public void SendApply(string to_uuid)
		{
			// All checks run only when OK is pressed, so room membership and voice-area state are
			// read at that moment, not when the popup opened.
			Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
			popup?.Initialize(
				Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
				Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_1_1"),       // プライベートボイスチャンネルへの招待を送信しますか？
				new Common2ButtonPopup.Param(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),   // OK
					delegate
					{
						// VC申請送信
						if (RoomInfoManager.Instance.GetRoomUserinfo(to_uuid) == null)
						{
							// (送信相手がルーム内にいない場合)
							PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
							okPopup
								.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), // 確認
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_2_1"));            // 送信相手がルーム内にいないため招待を送信できませんでした
							return;
						}

						// ボイスエリアにいたら発信出来ない
						bool is_voice_area = false;
						{
							// Scans other avatars' MunObjSync components for the target's
							// character id. The last matching avatar decides is_voice_area, and a
							// target with no avatar counts as outside a voice area.
							var list = OtherAvatarManager.Instance.OtherList.transform;
							if (list != null)
							{
								foreach (var importantMunObjSync in list)
								{
									MunObjSync munObjSync = ((Transform)importantMunObjSync).GetComponent<MunObjSync>();
									if(munObjSync.CharacterID == to_uuid)
									{
										is_voice_area = munObjSync.getPrivateSpeakFlag;
                                    }
								}
							}
						}
						if(is_voice_area == true)
						{
							// 送信失敗
							PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
							okPopup
								.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_3_1"));           // 送信相手がマイクボイスエリアにいるため招待を送信できませんでした
							return;
						}

						// Falls back to an empty string when login info is missing, and that value
						// is then used as the RPC sender and the channel-id prefix.
						string from_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

						// 現状ボイスチャンネルに「入室していなければ」チャンネル作成して招待送信
						if (connectionState_ == ConnectionState.Connected)
						{
							// Already in a channel: the invitation points to the current channel
							// and no join request is made.
							NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Apply(from_uuid, to_uuid, channelId_);

							PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
							okPopup
								?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
											Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_4_1"));           // プライベートボイスチャンネルへの招待を送信しました
							return;
						}
						else if (connectionState_ == ConnectionState.Disconnected)
						{
							// In the Connecting state neither branch runs, so pressing OK does
							// nothing. A new channel id is the sender's uuid, the literal -PVC-
							// and the game time formatted as 14 digits; for example, uuid abc
							// gives abc-PVC- followed by those digits.
							string from_signature = GameTimeManager.GetDateTimeByUnixTime(GameTimeManager.Instance.GetGameUnixTime()).ToString("yyyyMMddhhmmss");
							string channelId = string.Format("{0}-PVC-{1}", from_uuid, from_signature);

							// Being in a voice area blocks creating a channel: the invite view for
							// the would-be id is closed and no request is sent.
							if (PrivateSpeakAreaManager.Instance.GetNowAreaChat() == true)
							{
								// 送信失敗
								PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
								okPopup
									.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
									Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_5_1"));           // プライベートボイスチャンネル: ボイスエリアに入室中のため送信できませんでした

								privateVoiceChatInvite.Close(channelId);
							}
							else
							{
								// Force mode is used for a new channel, while SendAccept joins an
								// existing one with Check; the callback runs only for the Join
								// status.
								JoinVoiceChannel(JoinVoiceChannelMode.Force,
									channelId,
									delegate ()
									{
										connectionState_ = ConnectionState.Connected;
										channelId_ = channelId;
										channelName_ = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(channelId_);

										// The RPC carries the channelId_ stored just above, so the
										// assignment must come first.
										NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Apply(from_uuid, to_uuid, channelId_);
										// 相手から拒否されると拒否チャンネルに入れなくなるので先に入っておく
										SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_, true, null, null, null);
										SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);

										// 空白対策の暫定処置
										RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(from_uuid);
										// Adds the player without a duplicate check, unlike
										// SendAccept; the name falls back to empty when room info
										// is missing.
										participationInfos_.Add(new ParticipationInfo(from_uuid, roomUserinfo?.name ?? ""));
										UpdatePrivateVoiceChatUserList();

										// 送信成功
										PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
										okPopup
											?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),   // 確認
														Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_7_1"),         // プライベートボイスチャンネルへの招待を送信しました
														LanguageSetPopup);
										return;
									});
							}
						}

					}, true, "se_common_ok"),
					new Common2ButtonPopup.Param(
						Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")));  // キャンセル
		}


		// プライベートVC申請受信
		public void RecvApply(string from_uuid, string channelId)
		{
			// VC招待は「誰のボイスチャンネルにも入室していなければ」展開
			if (connectionState_ == ConnectionState.Connected)
			{
				// Already Connected: the invitation is discarded with a notice and every invite
				// view is closed for its channel id, while requestChannelId_ is left unchanged.
				PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
				okPopup
					.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), // 確認
							   Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_8_1")     // 現在別のプライベートボイスチャンネルに参加しているため受信した招待を破棄しました
					);


				for (int i = 0; i < pvciList.Count; i++)
				{
					pvciList[i].Close(channelId);
				}

				return;
			}
			else if (connectionState_ == ConnectionState.Disconnected)
			{
				// An empty sender is ignored, and in the Connecting state the invitation is
				// dropped silently. The id is stored so that a later SendAccept or SendReject
				// answers this invitation.
				if (!String.IsNullOrEmpty(from_uuid))
				{
					requestChannelId_ = channelId;
					ProfilePopup profilePopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", false, false) as ProfilePopup;
					profilePopup.Initialize(from_uuid, ProfilePopup.Mode.ApplyPrivateVoiceChat);
				}
			}
		}

		// 承認
		public void SendAccept(string to_uuid)
		{
            // 許可判定
            if (AppConfig.IsCloudGaming == true && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                // In cloud gaming on the Life project, accepting stops at TitleUi.Disabled and no
                // request is sent.
                TitleUi.Disabled();
                return;
            }

			// Taken from the last RecvApply, so this accepts whichever invitation was stored most
			// recently.
			string channelId = requestChannelId_;

			// ボイスエリアにいなければチャンネル入室して返答
			if (PrivateSpeakAreaManager.Instance.GetNowAreaChat() == true)
			{
				// 送信失敗
				PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
				okPopup
					.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_10_1"));           // ボイスエリアに入室中のため承認できませんでした

				for (int i = 0; i < pvciList.Count; i++)
				{
					pvciList[i].Close(channelId);
				}

				return;
			}

			// Check mode joins only under the limit. The Joined and Check statuses end in popups
			// and leave the state Disconnected.
			JoinVoiceChannel(JoinVoiceChannelMode.Check,
				channelId,
				delegate ()                  // callback
				{
					connectionState_ = ConnectionState.Connected;
					channelId_ = channelId;
					channelName_ = SingletonMonoBehaviour<MMVVServiceManager>.Instance.MakeChannelName(channelId_);

					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Connect(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_, true, null, null, null);
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateWorld, channelName_);

					// 空白名無対策
					string self_characterUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
					// Adds the player with the room-info name, or an empty one, only when not
					// already listed.
					if (GetParticipationInfo(self_characterUuid) == null)
					{
						RoomUserinfo roomUserinfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(self_characterUuid);
						participationInfos_.Add(new ParticipationInfo(self_characterUuid, roomUserinfo?.name ?? ""));
					}

					// Closes every invite view for the accepted channel after connecting, then
					// refreshes the member list.
					for (int i = 0; i < pvciList.Count; i++)
					{
						pvciList[i].Close(channelId);
					}

					UpdatePrivateVoiceChatUserList();

					LanguageSetPopup();

					return;
				});
		}

		// 拒否
		public void SendReject(string to_uuid)
		{
			// Rejecting is local: it only closes the invite views for the stored channel id and
			// sends nothing to the server or the inviter.
			string channelId = requestChannelId_;

			for (int i = 0; i < pvciList.Count; i++)
			{
				pvciList[i].Close(channelId);
			}
		}

		// 離脱確認の表示
		public void SendLeave()
		{
			// The confirmation appears only while Connecting or Connected; otherwise the call does
			// nothing.
			if (connectionState_ == ConnectionState.Connecting || connectionState_ == ConnectionState.Connected)
			{
				Common2ButtonPopup popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
				popup?.Initialize(
					Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
					Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_14_1"),       // プライベートボイスチャンネルから離脱しますか？
					new Common2ButtonPopup.Param(
						Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),   // OK
						delegate
						{
							// ルームから退出
							// ExecLeave sends the leave request once and tears down on success.
							ExecLeave();
						}, true, "se_common_ok"),
						new Common2ButtonPopup.Param(
							Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel")));  // キャンセル
			}
		}

		// 離脱
		private void ExecLeave()
		{
			// On an API error, only the error popup appears, and connectionState_,
			// participationInfos_ and the voice connection stay unchanged.
			LeaveVoiceChannel(
				channelId_,
				delegate ()                  // callback
				{
					string character_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

					NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateVoiceChat_Leave(character_uuid, channelId_);

					// The leave sound plays only if someone besides the player was listed; the
					// list is cleared just after, so this check must come first.
					bool only_self_flg = true;

					if (character_uuid != null)
					{
						foreach (ParticipationInfo info in participationInfos_)
						{
							if (info.uuid != character_uuid)
							{
								only_self_flg = false;
							}
						}
					}

					if (only_self_flg == false)
					{
						LeaveVoiceChannelSE();
					}

					participationInfos_.Clear();
					connectionState_ = ConnectionState.Disconnected;

					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Disconnect(MMVVServiceManager.ConnectionType.PrivateWorld);
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.ClearRecvBuffer(MMVVServiceManager.ConnectionType.Normal);
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.DisconnectForChat(MMVVServiceManager.ConnectionType.PrivateWorld);


					UpdatePrivateVoiceChatUserList();

					// Notifies shared content and removes web camera views using the player's own
					// uuid.
					StartCoroutine(SingletonMonoBehaviour<ShareContentManager>.Instance.OnOthereUserLeave(character_uuid, 1.0f));
					SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.RemoveWebCamRelatedForChat(character_uuid, checkUseWebCameraForChat: true);
				});
		}

		// 離脱の受信（何もしない）
		public void RecvLeave(string uuid, string channelId)
		{
		}


		//　プライベートVCへの招待の受領
		public void RecvPrivateVoiceChatInvite(RoomUserinfo _roomUserinfo, PrivateVoiceChatLogInfo _privateVoiceChatLogInfo)
		{
            // Closing views for the same channel first keeps one view per channel when an
            // invitation arrives again.
            for (int i = 0; i < pvciList.Count; i++)
            {
                pvciList[i].Close(_privateVoiceChatLogInfo.channelId);
            }

            AddInvite(_roomUserinfo, _privateVoiceChatLogInfo);
		}

		//　プライベートVC招待欄に追加
		public void AddInvite(RoomUserinfo _roomUserinfo, PrivateVoiceChatLogInfo _privateVoiceChatLogInfo)
		{
			// メニューが開いてない場合
			Transform _parent = MainMenu.Instance?.getReceiveInviteRequestPos;
			// Uses the main menu's receive position when available, otherwise the template's
			// parent; with neither, the invitation is dropped without adding data.
			if (_parent == null)
			{
				_parent = privateVoiceChatInvite?.transform?.parent;
				if (_parent == null)
				{
					return;
				}
			}

			// Clones the template under the chosen parent; this clone's component is the one added
			// to pvciList and opened.
			PrivateVoiceChatInvite privatevoicechatinvite = GameObject.Instantiate(privateVoiceChatInvite.gameObject, _parent).GetComponent<PrivateVoiceChatInvite>();
			if (privatevoicechatinvite.baseRectTransform != null)
			{
				// Subtracts 1 from the pivot's y; for example, (0.5, 1) becomes (0.5, 0), moving
				// the positioning point from the top edge to the bottom edge.
				privatevoicechatinvite.baseRectTransform.pivot -= new Vector2(0.0f, 1.0f);
			}

			NodeData _data = new NodeData();
			_data.RoomUserInfo = _roomUserinfo;
			_data.PrivateVoiceChatLogInfo = _privateVoiceChatLogInfo;
			// Each invitation starts in the Wait state.
			_data.NodeState = State.Wait;

			if (privatevoicechatinvite != null)
			{
				pvciList.Add(privatevoicechatinvite);
			}

			InviteListAdd(_data, privatevoicechatinvite);
		}
		/// <summary>
		/// Adds while the count is at most 100, so up to 101 entries fit; once full, the data is
		/// not stored and the clone, already in pvciList, is not opened.
		/// </summary>
		private void InviteListAdd(NodeData _data, PrivateVoiceChatInvite pvci)
		{
			// リストの上限数を超えていなかったら
			if (nodeDataList.Count <= InviteListMax)
			{
				nodeDataList.Add(_data);
				// Unity's overloaded bool test also treats a destroyed view as absent.
				if (pvci)
				{
					pvci.Open(_data);
				}
			}
		}

		/// <summary>
		/// Compares with the logged-in character uuid, which is empty if login info is missing.
		/// </summary>
		private bool IsSelfUUID(string character_uuid)
		{
			string self_character_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			return character_uuid == self_character_uuid;
		}

		private bool IsSelfUUID(uint appUserIntId)
		{
			string self_character_uuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

			// Participants arrive as a uint id, and self is matched by comparing that id with the
			// string hash of the character uuid. This only holds while the server derives the id
			// from the same GetHashCode of the same string. The int hash is reinterpreted as uint
			// for the comparison.
			return appUserIntId == unchecked((uint)self_character_uuid.GetHashCode());
		}

		/// <summary>
		/// Linear search by exact uuid; returns the first match, or null for no match or an empty
		/// list.
		/// </summary>
		private ParticipationInfo GetParticipationInfo(string character_uuid)
		{
			foreach (ParticipationInfo info in participationInfos_)
			{
				if (info.uuid == character_uuid)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Same linear search keyed by the numeric id; if two uuids share a hash, the first listed
		/// is returned.
		/// </summary>
		private ParticipationInfo GetParticipationInfo(uint appUserIntId)
		{
			foreach (ParticipationInfo info in participationInfos_)
			{
				// This uses the same hash-to-uint rule as IsSelfUUID(uint).
				if (unchecked((uint)info.uuid.GetHashCode()) == appUserIntId)
				{
					return info;
				}
			}

			return null;
		}

		// VCユーザリストを更新する
		private void UpdatePrivateVoiceChatUserList()
		{
            // Refreshes only if the private chat-log panel exists and has a tab flagged
            // PrivateVoiceChatUserList; only the first such tab is updated.
            var popup = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog, PileUpArea.SubType.Private);

			if (popup != null)
			{
				PileupTabMenu pileupTabMenu = popup.GetComponent<PileupTabMenu>();
				if (pileupTabMenu != null)
				{
					foreach (UiPileupTab uiPileupTab in pileupTabMenu.pileupTabs)
					{
						if (uiPileupTab.pileupTabFlag == PileupTabFlag.PrivateVoiceChatUserList)
						{
							uiPileupTab.content.GetComponent<PrivateVoiceChatUserList>().UpdateList();
							break;
						}
					}
				}
			}
		}


		// チャンネルへ参加
		private void JoinVoiceChannel(JoinVoiceChannelMode join_mode, string channel_id, Action callback)
		{
			// The callback is invoked only for status Join; statuses outside the three cases fall
			// through with no action.
			int room_id = (int)RoomInfoManager.Instance.roomInfo.roomId;

			BaseRequestData requestData = VoiceChannelJoinContainer.GetRequestData(VoiceChannelType.Private, room_id, channel_id, join_mode, JoinMax);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("voice/channel/join", WebRequestManager.ReceiveType.Json, requestData,
				delegate ()
				{
					VoiceChannelJoinResponse response = VoiceChannelJoinContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					if (response.__bas.result == "OK")
					{
						switch (response.__dat.status)
						{
							case (int)VoiceChannelJoinStatus.Join:
								{
									callback?.Invoke();
									break;
								}
							case (int)VoiceChannelJoinStatus.Joined:
								{
									PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
									okPopup
										?.Initialize(
											Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
											Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_11_1"),       // すでに参加しています
											delegate ()
											{
												// Closes the invite views only after the user
												// dismisses the already-joined notice.
												for (int i = 0; i < pvciList.Count; i++)
												{
													pvciList[i].Close(channel_id);
												}
											});
									break;
								}
							case (int)VoiceChannelJoinStatus.Check:
								{
									PopupCommonOk okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
									okPopup
										?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
													Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_12_1"));       // ユーザー数が上限に達したため、入室できませんでした
									break;
								}
						}
					}
					else
					{
						// A non-OK result shows an API error popup and never calls the callback.
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				});
		}

		// チャンネルから抜ける
		private void LeaveVoiceChannel(string channel_id, Action callback)
		{
			// Same request shape as a join but without a mode or limit; the callback runs only on
			// an OK result.
			int room_id = (int)RoomInfoManager.Instance.roomInfo.roomId;

			BaseRequestData requestData = VoiceChannelLeaveContainer.GetRequestData(VoiceChannelType.Private, room_id, channel_id);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("voice/channel/leave", WebRequestManager.ReceiveType.Json, requestData,
				delegate ()
				{
					VoiceChannelLeaveResponse response = VoiceChannelLeaveContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

					if (response.__bas.result == "OK")
					{
						callback?.Invoke();
					}
					else
					{
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				});
		}

		// ルームID指定VCユーザ一覧取得
		private void ListVoiceChannel(string channel_id, Action callback)
		{
			// Logs each channel's type, id and counts, then calls the callback; a null list still
			// counts as success.
			int room_id = (int)RoomInfoManager.Instance.roomInfo.roomId;

			BaseRequestData requestData = VoiceChannelListContainer.GetRequestData(VoiceChannelType.Private, room_id, channel_id);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("voice/channel/list", WebRequestManager.ReceiveType.Json, requestData,
				delegate ()
				{
					VoiceChannelListResponse response = VoiceChannelListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

					if (response.__bas.result == "OK")
					{
						if (response.__dat.list != null)
						{
							foreach (VoiceChannelInfo channelInfo in response.__dat.list)
							{
								Debug.Log(string.Format("channelType={0}, channelId={1}, joinCount={2}, joinMax={3}", channelInfo.channelType, channelInfo.channelId, channelInfo.joinCount, channelInfo.joinMax));
							}
						}

						callback?.Invoke();
					}
					else
					{
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				});
		}

		/// <summary>
		/// Prevents a second join sound while one is playing; the flag is cleared only through
		/// JoinCallback.
		/// </summary>
		private void JoinVoiceChannelSE()
		{
			if (isJoinSE)
			{
				return;
			}
			isJoinSE = true;
            // If a leave sound is playing, every SE player whose GameObject is named
            // se_privatevoicechatout is stopped, so the two sounds do not overlap.
            if (isLeaveSE)
			{
				// 削除(exit)を鳴らさない
				foreach (IWAudioPlayer audioSource in IWAudioManager.Instance.seIWAudioPlayer)
				{
					string nameOfAudioSon = audioSource.gameObject.name;
					if (nameOfAudioSon == "se_privatevoicechatout")
					{
						audioSource.Stop();
                    }
				}
			}

			IWAudioManager.Instance.PlaySound("se_privatevoicechatjoin", null, JoinCallback, false);
		}

		/// <summary>
		/// Mirrors JoinVoiceChannelSE with the join and leave roles swapped.
		/// </summary>
		private void LeaveVoiceChannelSE()
		{
			if (isLeaveSE)
			{
				return;
			}
			isLeaveSE = true;
            if (isJoinSE)
			{
				// 入室(enter)を鳴らさない
				foreach (IWAudioPlayer audioSource in IWAudioManager.Instance.seIWAudioPlayer)
				{
					string nameOfAudioSon = audioSource.gameObject.name;
					if (nameOfAudioSon == "se_privatevoicechatjoin")
					{
						audioSource.Stop();
					}
				}
			}
			IWAudioManager.Instance.PlaySound("se_privatevoicechatout", null, LeaveCallback, false);
		}


		/// <summary>
		/// Matches the audio callback signature; clearing the flag lets the next join sound play.
		/// </summary>
		public void IsJoinSeSet(AudioSource audioSource)
		{
			isJoinSE = false;
		}

		public void IsLeaveSeSet(AudioSource audioSource)
		{
			isLeaveSE = false;
		}

		// 日本語-英語音声認識のロザッタ言語設定ポップアップ起動
		public void LanguageSetPopup()
		{
			// Only the Life project offers the choice; elsewhere nothing opens.
			if (AppConfig.projectId != AppConfig.ProjectId.Life)
			{
				return;
			}

			Common2ButtonPopup popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
			popup
				?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),     // 確認
							Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_18_1"),       // ロザッタ  設定
							new Common2ButtonPopup.Param(
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_18_2"),       // 日本語  ⇒  English
								delegate ()
								{
									// The first button makes Japanese the source and English the
									// target, and the second swaps them.
									SpeechToTextManager.Instance.SetLanguageCode(RozettaProgramManager.LANGUAGES["日本語"], RozettaProgramManager.LANGUAGES["英語"]);
								},
								true,
								"se_common_ok"
							),
							new Common2ButtonPopup.Param(
								Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_privatevoicechatmanager_18_3"),       // English  ⇒  日本語
								delegate ()
								{
									SpeechToTextManager.Instance.SetLanguageCode(RozettaProgramManager.LANGUAGES["英語"], RozettaProgramManager.LANGUAGES["日本語"]);
								},
								true,
								"se_common_ok"
							));
		}

	}
}
