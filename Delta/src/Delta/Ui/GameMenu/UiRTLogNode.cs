/*
 * Renders one real-time log entry in one of several layouts chosen by its LogNodeType, and handles
 * the clicks made on it. Initialize forces system messages to Sysmsg and registers behavior
 * messages with AnimationEventManager. It then runs every per-layout Update method, each of which
 * returns at once unless the type matches, and activates only the matching layout's NodeParent.
 * The data is stored in logNodeData only after all of that. The click handlers (comment menu,
 * profile, report, reply, voice chat, profile trade) read that stored copy, so they depend on
 * Initialize having succeeded first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Cinemachine;
using Delta.Core;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Network;
using Delta.Network.RealTime;
using Delta.Core.GameTime;
using Delta.Avatar;
using Delta.Avatar.Animation;
using Delta.Network.Container;
using IwSdk.Common.Constant;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
	public class UiRTLogNode : UiColliderNode
	{
		//Constant
		public enum LogNodeType : byte
		{
			/// <summary>
			/// Each value selects one layout by an equality test in Initialize; Dummy (255) matches
			/// none of them, so every present layout is hidden.
			/// </summary>
			Comment,
			Tip,
			Evolution,
			SysLog,
			Sysmsg,
			PrivateVoiceChat,
			ProfileTradeSend,
			ProfileTradeRecv,
			Dummy = 255
		}

		/// <summary>
		/// The numeric value is used as an index into the colorImage array by SetLogColorImage, so
		/// the order here must match the order of the serialized sprites.
		/// </summary>
		public enum LogNodeColorType
		{
			Normal,
			Cast,
			Culb,
			Contact,
		}

		/// <summary>
		/// Seconds passed to the name card trade as its wait time; the Life project overrides it
		/// with 15.
		/// </summary>
		private static readonly float PROFILE_TRADE_WAIT_TIME = 10f;
		private static readonly Color32 LOG_COLOR_NORMAL = new Color32(255, 255, 255, 255);
		private static readonly Color32 LOG_COLOR_CAST = new Color32(255, 217, 102, 255);
		private static readonly Color32 LOG_COLOR_CULB = new Color32(226, 240, 217, 255);
		private static readonly Color32 LOG_COLOR_CONTACT = new Color32(255, 204, 255, 255);

		//Structure parameter
		public struct UiRTLogNodeData
		{
			/// <summary>
			/// Plain value struct: passing it to the Update methods copies it, so changes made
			/// inside them do not reach the stored logNodeData.
			/// </summary>
			public uint log_id;
			public ushort log_data_type;
			public LogNodeType log_node_type;
			public LogNodeColorType color_typ;
			public string msg_uuid;
			public string character_uuid;
			public string account_name;
			public string text;
			public string thumbnail_1;
			public string thumbnail_2;
			public long recvGameUnixTime;
			public bool isSystemMessage;
			public bool isBehaviorMessage;
            /// <summary>
            /// When set, the comment name comes from RTLogManager and the reply/request buttons can
            /// appear; when null, the raw account_name is used and both buttons stay hidden.
            /// </summary>
            public RTLogData dat_;
        }

		//Class parameter

		[SerializeField]
		private UIComment_Player ui_comment_player;
		[SerializeField]
		private UIComment ui_comment;
		[SerializeField]
		private UITip ui_tip;
		[SerializeField]
		private UIEvolution ui_evo;
		[SerializeField]
		private UISystem ui_sys;
		[SerializeField]
		private UISystemMessage ui_sysmeg;
		[SerializeField]
		private UIPrivateVoiceChat ui_privateVoiceChat;
		[SerializeField]
		private UIProfileTradeSend ui_profileTradeSend;
		[SerializeField]
		private UIProfileTradeRecv ui_profileTradeRecv;

		[SerializeField]
		private Transform coverNode;

		/// <summary>
		/// Indexed by LogNodeColorType; an entry missing for a given colour leaves the layout's
		/// sprite unchanged.
		/// </summary>
		[SerializeField]
		private ColorImageSwitch[] colorImage;

		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_RTLOGNODE))]
		private Text[] localizeTexts;
		[SerializeField]
		public GameObject loudSpeakerButton;
		[SerializeField]
		public GameObject loudSpeakerButton2;
		
		/// <summary>
		/// Set only at the end of a successful Initialize; every click handler below reads it.
		/// </summary>
		private UiRTLogNodeData logNodeData;

		private bool catchFlag;

		
		//-----------------------------------------------
		//Delegate
		//-----------------------------------------------
		public delegate void LogNodeDelegate(UiRTLogNode _logNode);
		/// <summary>
		/// Public hooks for the owner; enableDelegate_ is fired from OnEnable with this node as the
		/// argument.
		/// </summary>
		public LogNodeDelegate catchDelegate_;
		public LogNodeDelegate enableDelegate_;

		public UIComment GetUIComment()
		{
			return ui_comment;
		}

		public UITip GetUITip()
		{
			return ui_tip;
		}

		public UIEvolution GetUIevo()
		{
			return ui_evo;
		}

		public UISystem GetUISys()
		{
			return ui_sys;
		}

		public UIPrivateVoiceChat GetUIPrivateVoiceChat()
		{
			return ui_privateVoiceChat;
		}

		public UIProfileTradeSend GetUIProfileTradeSend()
		{
			return ui_profileTradeSend;
		}

		public UIProfileTradeRecv GetUIProfileTradeRecv()
		{
			return ui_profileTradeRecv;
		}

		void Awake()
		{
		}

		public bool Initialize(UiRTLogNodeData _logNodeData)
		{
			// Base collider setup must succeed first; on failure nothing is shown or stored and
			// logNodeData keeps its previous value.
			if (!Initialize())
			{
				return false;
			}

			LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_RTLOGNODE)));

			// isSystemMessage overrides whatever type was sent, so such entries always use the
			// Sysmsg layout.
			if (_logNodeData.isSystemMessage)
			{
				_logNodeData.log_node_type = LogNodeType.Sysmsg;
			}
			if(_logNodeData.isBehaviorMessage)
            {
				// Registers this node under the character's uuid before UpdateUISystemMessage
				// runs, which then reads element [0] of that same entry; the first registered node
				// for a character therefore decides the loudspeaker button state of later ones.
				AnimationEventManager.Instance.raisedHandsLog[_logNodeData.character_uuid].Add(this);
			}
			
			
			

			// Each layout block is skipped when its reference is unassigned; otherwise it fills
			// its contents and shows its NodeParent only when the type matches, so exactly one
			// layout is visible for a known type.
			if (ui_comment != null)
			{
				UpdateUIComment(_logNodeData);
				SetLogColorImage(ui_comment.ColorImage, _logNodeData.color_typ);
				ui_comment.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Comment);
			}

			if (ui_tip != null)
			{
				UpdateUITip(_logNodeData);
				SetLogColorImage(ui_tip.ColorImage, _logNodeData.color_typ);
				ui_tip.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Tip);
			}

			if (ui_evo != null)
			{
				UpdateUIEvolution(_logNodeData);
				ui_evo.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Evolution);
			}

			if (ui_sys != null)
			{
				UpdateUISystem(_logNodeData);
				ui_sys.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.SysLog);
			}

			if (ui_sysmeg != null)
			{
				UpdateUISystemMessage(_logNodeData);
				ui_sysmeg.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.Sysmsg);
			}

			if (ui_privateVoiceChat != null)
			{
				UpdateUIPrivateVoiceChat(_logNodeData);
				ui_privateVoiceChat.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.PrivateVoiceChat);
			}

			if (ui_profileTradeSend != null)
			{
				UpdateUIProfileTradeSend(_logNodeData);
				ui_profileTradeSend.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.ProfileTradeSend);
			}

			if (ui_profileTradeRecv != null)
			{
				UpdateUIProfileTradeRecv(_logNodeData);
				ui_profileTradeRecv.NodeParent?.gameObject?.SetActive(_logNodeData.log_node_type == LogNodeType.ProfileTradeRecv);
			}

			// The cover starts hidden on every initialization; ShowCoverNode toggles it
			// afterwards.
			GetCoverNode()?.SetActive(false);

			logNodeData = _logNodeData;

			return true;
		}


		private GameObject GetCoverNode()
		{
			GameObject ret = null;

			if (coverNode != null && coverNode.gameObject != null)
			{
				ret = coverNode.gameObject;
			}

			return ret;
		}

		/// <summary>
		/// Picks the sprite by the colour enum's numeric value, e.g. Contact is 3 and needs at
		/// least four entries in colorImage; a shorter or null array leaves the current sprite in
		/// place.
		/// </summary>
		private void SetLogColorImage(Image color_img, LogNodeColorType color_type)
		{
			if (color_img == null)
			{
				return;
			}

			int n = (int)color_type;

			if (colorImage != null && colorImage.Length > n)
			{
				color_img.sprite = colorImage[n].image;
			}
		}

		public void ShowCoverNode(bool is_show)
		{
			GameObject obj = GetCoverNode();

			if (obj)
			{
				obj.SetActive(is_show);
			}
		}

		public UiRTLogNodeData GetLogNodeData()
		{
			return logNodeData;
		}

		private void UpdateUICommentPlayer(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.Comment)
			{
				return;
			}

			if (ui_comment_player.BodyOf != null)
			{
				ui_comment_player.BodyOf.text = WordChecker.Replace(_logNodeData.text);
			}
		}

		private void UpdateUIComment(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.Comment)
			{
				return;
			}

			// UserNameText is a plain string rather than a Text, kept for OnClickReport; a null or
			// empty name from RTLogManager is stored as "".
			if (ui_comment.UserNameText != null)
			{
				if (_logNodeData.dat_ != null)
				{
					string o = RTLogManager.Instance.GetLogCommentName(_logNodeData);
					if (!string.IsNullOrEmpty(o))
					{
						ui_comment.UserNameText = o;
					}
					else
					{
						ui_comment.UserNameText = "";
					}
				}
				else
				{
					ui_comment.UserNameText = _logNodeData.account_name;
				}
			}

			if (ui_comment.BodyOf != null)
			{
				// Falls back to "" when any link of the login chain is missing, so no uuid matches
				// and the other-name colour is used.
				string myId = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";

				string color = AppConfig.OtherNameTextColor;
				// For the player's own comments the bracketed name is replaced by the profile
				// account name; this only changes the local copy used to build the text below.
				if (_logNodeData.character_uuid == myId)
				{
					_logNodeData.account_name = UserInfoManager.Instance?.myProfileData?.accountName ?? "";
					color = AppConfig.SelfNameTextColor;
				}

				string body_str = WordChecker.Replace(_logNodeData.text);
				// Example: colour X, name "Ann", text "hi" gives "<color=X>[Ann]</color> hi", with
				// the body passed through WordChecker first.
				ui_comment.BodyOf.text = string.Format("<color={0}>[{1}]</color> {2}", color, _logNodeData.account_name, body_str);
			}

			if (ui_comment.time != null)
			{
				// The receive time is shown as 24-hour hours and minutes, e.g. 14:05.
				ui_comment.time.text = GameTimeManager.GetDateTimeByUnixTime(_logNodeData.recvGameUnixTime).ToString("HH:mm");
			}

			if (ui_comment.buttonFrame != null)
			{
				// A new comment starts collapsed: the frame is hidden, so the sprite is
				// FrameImage1, ArrowClose is shown and ArrowOpen hidden.
				ui_comment.buttonFrame.SetActive(false);

				ui_comment.ColorImage.sprite = !ui_comment.buttonFrame.activeSelf ? ui_comment.FrameImage1.sprite : ui_comment.FrameImage2.sprite;

				ui_comment.ArrowOpen.SetActive(ui_comment.buttonFrame.activeSelf);
				ui_comment.ArrowClose.SetActive(!ui_comment.buttonFrame.activeSelf);
			}
		}

		private void UpdateUITip(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.Tip)
			{
				return;
			}

			if (ui_tip.UserNameText != null)
			{
				ui_tip.UserNameText.text = _logNodeData.account_name;
			}

			if (ui_tip.BodyOf != null)
			{
				ui_tip.BodyOf.text = _logNodeData.text;
			}
		}

		private void UpdateUIEvolution(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.Evolution)
			{
				return;
			}

			// Only the first two lines are used: "A\nB\nC" shows "A" and "B" and drops "C"; a
			// single line leaves SndText empty.
			string[] lines = (_logNodeData.text).Split('\n');

			if (ui_evo.FstText != null)
			{
				ui_evo.FstText.text = lines.Length > 0 ? lines[0] : string.Empty;
			}

			if (ui_evo.SndText != null)
			{
				ui_evo.SndText.text = lines.Length > 1 ? lines[1] : string.Empty;
			}
		}

		private void UpdateUISystem(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.SysLog)
			{
				return;
			}

			if (ui_sys.BodyOf != null)
			{
				ui_sys.BodyOf.text = _logNodeData.text;
			}
		}

		private void UpdateUISystemMessage(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.Sysmsg)
			{
				return;
			}
			// Own messages use the self colour; any other uuid switches to the other-name colour.
			string myId = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
			string color = AppConfig.SelfNameTextColor;
			AnimationEventManager animationEventManager = AnimationEventManager.Instance;

            if (myId != _logNodeData.character_uuid)
            {
				color = AppConfig.OtherNameTextColor;
            }

			if (ui_sys.BodyOf != null)
			{
				ui_sysmeg.BodyOf.text = _logNodeData.text;
			}

			// This formatted string replaces whatever was written just above, putting the coloured
			// account name before the text.
			ui_sysmeg.BodyOf.text = string.Format("<color={0}>{1}</color> {2}", color, _logNodeData.account_name, _logNodeData.text);

			// For non-behavior messages whose account name has 10 or more characters, the body is
			// broken after its first three characters, e.g. text "abcdef" becomes "abc" on the
			// first line and "def" on the next.
			if (!_logNodeData.isBehaviorMessage && _logNodeData.account_name.Length >= 10)
			{
				string first_string = _logNodeData.text.Substring(0, 3);//全角スペース含めて３文字ぶん抜き取る
				string second_string = _logNodeData.text.Substring(3);
				ui_sysmeg.BodyOf.text = string.Format("<color={0}>{1}</color> {2}\n{3}", color, _logNodeData.account_name, first_string, second_string);
			}

			// Behavior messages show loudSpeakerButton, unless the first node registered for this
			// character already shows loudSpeakerButton2, in which case this node copies that
			// state.
			if (_logNodeData.isBehaviorMessage)
			{
				loudSpeakerButton.SetActive(true);
				if (animationEventManager.raisedHandsLog[_logNodeData.character_uuid][0].loudSpeakerButton2.activeSelf)
				{
					loudSpeakerButton.SetActive(false);
					loudSpeakerButton2.SetActive(true);
				}
			}

			if (ui_sysmeg.time != null)
			{
				ui_sysmeg.time.text = GameTimeManager.GetDateTimeByUnixTime(_logNodeData.recvGameUnixTime).ToString("HH:mm");
			}
		}

		private void UpdateUIPrivateVoiceChat(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.PrivateVoiceChat)
			{
				return;
			}

			// The text field carries JSON here; msg becomes the body and name the user label.
			var jsonData = JsonUtility.FromJson<PrivateVoiceChatLogInfo>(_logNodeData.text);

			if (ui_privateVoiceChat.BodyOf != null)
			{
				ui_privateVoiceChat.BodyOf.text = jsonData.msg;
			}

			if (ui_privateVoiceChat.UserNameText != null)
			{
				// An empty name hides the label's whole parent object instead of showing a blank
				// name.
				if (string.IsNullOrEmpty(jsonData.name) == false)
				{
					ui_privateVoiceChat.UserNameText.transform.parent.gameObject.SetActive(true);
					ui_privateVoiceChat.UserNameText.text = jsonData.name;
				}
				else
				{
					ui_privateVoiceChat.UserNameText.transform.parent.gameObject.SetActive(false);
				}
			}
		}

		private void UpdateUIProfileTradeSend(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.ProfileTradeSend)
			{
				return;
			}

			// Same JSON pattern as the voice chat log, but the label shows the trade partner's
			// to_name.
			var jsonData = JsonUtility.FromJson<NameCardTradeLogInfo>(_logNodeData.text);

			if (ui_profileTradeSend.BodyOf != null)
			{
				ui_profileTradeSend.BodyOf.text = jsonData.msg;
			}

			if (ui_profileTradeSend.UserNameText != null)
			{
				if (string.IsNullOrEmpty(jsonData.to_name) == false)
				{
					ui_profileTradeSend.UserNameText.transform.parent.gameObject.SetActive(true);
					ui_profileTradeSend.UserNameText.text = jsonData.to_name;
				}
				else
				{
					ui_profileTradeSend.UserNameText.transform.parent.gameObject.SetActive(false);
				}
			}
		}

		private void UpdateUIProfileTradeRecv(UiRTLogNodeData _logNodeData)
		{
			if (_logNodeData.log_node_type != LogNodeType.ProfileTradeRecv)
			{
				return;
			}

			// Wait time defaults to PROFILE_TRADE_WAIT_TIME (10 seconds) and becomes 15 for the
			// Life project.
			float wait_time = PROFILE_TRADE_WAIT_TIME;
			if (AppConfig.projectId == AppConfig.ProjectId.Life)
			{
				wait_time = 15f;
			}

			// Builds the trade entry handed to NameCardTradeManager: closeFlag false, the chosen
			// wait time, and an action that calls OnClickProfileTradePop on this node.
			var nodeData = new NodeData();
			nodeData.NameCardTradeLogInfo = JsonUtility.FromJson<NameCardTradeLogInfo>(_logNodeData.text);
			// カウント後に送信処理をまわすため、名刺データでは制御しない
			nodeData.NameCardTradeLogInfo.closeFlag = false;
			nodeData.NameCardTradeLogInfo.waittime = wait_time;
			nodeData.NameCardTradeLogInfo.action = () => OnClickProfileTradePop();


			if (ui_profileTradeRecv.BodyOf != null)
			{
				ui_profileTradeRecv.BodyOf.text = nodeData.NameCardTradeLogInfo.msg;
			}

			if (ui_profileTradeRecv.UserNameText != null)
			{
				if (string.IsNullOrEmpty(nodeData.NameCardTradeLogInfo.to_name) == false)
				{
					ui_profileTradeRecv.UserNameText.transform.parent.gameObject.SetActive(true);
					ui_profileTradeRecv.UserNameText.text = nodeData.NameCardTradeLogInfo.to_name;
				}
				else
				{
					ui_profileTradeRecv.UserNameText.transform.parent.gameObject.SetActive(false);
				}
			}

			// The cover is hidden and the small profile image made clickable so the received trade
			// can be acted on.
			if(ui_profileTradeRecv.cover != null)
			{
				ui_profileTradeRecv.cover.SetActive(false);
			}

			if(ui_profileTradeRecv.nodeprofilesmall != null)
			{
				ui_profileTradeRecv.nodeprofilesmall.raycastTarget = true;
			}

			// Registers the trade under the partner's to_uuid.
			NameCardTradeManager.Instance.NameCardTradeInstantiate(nodeData.NameCardTradeLogInfo.to_uuid, nodeData);
		}

		/// <summary>
		/// Notifies the owner each time this node's GameObject becomes active, if a handler is set.
		/// </summary>
		private void OnEnable()
		{
			if (enableDelegate_ != null)
			{
				enableDelegate_(this);
			}
		}

		[System.Serializable]
		private class UIComment_Player
		{
			public Transform NodeParent;
			public Text BodyOf;
		}

		/// <summary>
		/// References for the comment layout; buttonFrame holds the request/reply/profile/report
		/// buttons that open under a comment.
		/// </summary>
		[System.Serializable]
		public class UIComment
		{
			public Transform NodeParent;
			public Image ColorImage;
			public Text BodyOf;
			public Text time;
			public GameObject buttonFrame;
			public Button button_request;
			public Button button_reply;
			public Button button_profile;
			public Button button_report;
			public Image FrameImage1;
			public Image FrameImage2;
			public GameObject ArrowOpen;
			public GameObject ArrowClose;
			//-----------------------------------------------------
			public string UserNameText = "";
		}

		[System.Serializable]
		public class UITip
		{
			public Transform NodeParent;
			public Text UserNameText;
			public Image ColorImage;
			public Text BodyOf;
		}

		[System.Serializable]
		public class UIEvolution
		{
			public Transform NodeParent;
			public Text FstText;
			public Text SndText;
		}

		[System.Serializable]
		public class UISystem
		{
			public Transform NodeParent;
			public Text BodyOf;
		}

		[System.Serializable]
		public class UISystemMessage
		{
			public Transform NodeParent;
			public Text BodyOf;
			public Text time;
		}

		[System.Serializable]
		public class UIPrivateVoiceChat
		{
			public Transform NodeParent;
			public Text BodyOf;
			public Text UserNameText;
		}

		[System.Serializable]
		public class UIProfileTradeSend
		{
			public Transform NodeParent;
			public Text BodyOf;
			public Text UserNameText;
		}

		[System.Serializable]
		public class UIProfileTradeRecv
		{
			public Transform NodeParent;
			public Text BodyOf;
			public Text UserNameText;
			public GameObject cover;
			public Image nodeprofilesmall;
		}

		[System.Serializable]
		public class ColorImageSwitch
		{
			public Sprite image;
			public string id = "";
		}

		/// <summary>
		/// The comment menu opens only when PileUp reports a usage level above 0. Each click
		/// toggles the frame, swaps sprite and arrows, refreshes the buttons and asks PileUp to
		/// scroll to this node's parent.
		/// </summary>
		public void OnClickCommentMessage()
		{
			int enable_level = MainMenu.Instance.PileUp.GetOpenMessageUsageEnabledLevel();
            if (enable_level <= 0) return;


			if (ui_comment.buttonFrame != null)
			{
				ui_comment.buttonFrame.SetActive(!ui_comment.buttonFrame.activeSelf);

				ui_comment.ColorImage.sprite = !ui_comment.buttonFrame.activeSelf ? ui_comment.FrameImage1.sprite : ui_comment.FrameImage2.sprite;

				ui_comment.ArrowOpen.SetActive(ui_comment.buttonFrame.activeSelf);
				ui_comment.ArrowClose.SetActive(!ui_comment.buttonFrame.activeSelf);
				
				UpdateCommentMessage();
				MainMenu.Instance.PileUp.SetRequestScrollTargetObject(transform.parent.gameObject);
			}

		}

        /// <summary>
        /// Refreshes the button set only while the frame is open; a closed frame leaves the buttons
        /// as they are.
        /// </summary>
        public void UpdateCommentMessage()
		{
			if (ui_comment.buttonFrame != null && ui_comment.buttonFrame.activeSelf)
			{
				// The player's own comments, and viewers whose room authority is not IW_ROOM_USER,
				// get only the profile button.
				string loginUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
				//LobbyUserの場合、リクエストボタンを表示しない
				if (logNodeData.character_uuid == loginUuid || UserInfoManager.getInstance.userRoomAuthority != IW_AuthorityType.IW_ROOM_USER)
				{
					ui_comment.button_request.gameObject.SetActive(false);
					ui_comment.button_reply.gameObject.SetActive(false);
					ui_comment.button_profile.gameObject.SetActive(true);
					ui_comment.button_report.gameObject.SetActive(false);
				}
				else
				{
					//返信ボタンの表示制御
					if (logNodeData.dat_ != null)
					{
						// For other users with dat_ present, Pike shows neither reply nor request,
						// Life shows reply when a participation info exists and request otherwise,
						// and other projects show request.
						PrivateTextChatManager.ParticipationInfo info = PrivateTextChatManager.Instance.GetParticipationInfo(logNodeData.character_uuid);

						switch (AppConfig.projectId)
						{
							case AppConfig.ProjectId.Pike:
								
								ui_comment.button_reply.gameObject.SetActive(false);
								ui_comment.button_request.gameObject.SetActive(false);
								break;

							case AppConfig.ProjectId.Life:
								//投稿データにInfoがある場合は返信できる形にする
								if (info != null)
								{
									ui_comment.button_request.gameObject.SetActive(false);
									ui_comment.button_reply.gameObject.SetActive(true);
								}
								else
								{
									ui_comment.button_request.gameObject.SetActive(true);
									ui_comment.button_reply.gameObject.SetActive(false);
								}
								break;

							default:
								ui_comment.button_reply.gameObject.SetActive(false);
								ui_comment.button_request.gameObject.SetActive(true);
								break;
						}
					}
					else
					{
						ui_comment.button_request.gameObject.SetActive(false);
						ui_comment.button_reply.gameObject.SetActive(false);
					}

					ui_comment.button_profile.gameObject.SetActive(true);
					ui_comment.button_report.gameObject.SetActive(true);
				}

				// If the comment's author has a Master, Owner, Staff or Exhibitor grade and the
				// viewer has no staff info, the report button is hidden again after being shown
				// above.
				var self = RoomInfoManager.Instance.GetStaffInfo(loginUuid);
				var target = RoomInfoManager.Instance.GetStaffInfo(logNodeData.character_uuid);
				if (target != null)
				{
					switch (target.gradeId)
					{
						case StaffInfo.GradeId.Master:
						case StaffInfo.GradeId.Owner:
						case StaffInfo.GradeId.Staff:
						case StaffInfo.GradeId.Exhibitor:
							if (self == null)
							{
								ui_comment.button_report.gameObject.SetActive(false);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Parses the stored JSON again: SendApply opens the partner's profile, RecvApply accepts
		/// the voice chat with from_uuid and channelId, and any other id does nothing.
		/// </summary>
		public void OnClickPrivateVoiceChatName()
		{
			var jsonData = JsonUtility.FromJson<PrivateVoiceChatLogInfo>(logNodeData.text);
			if (jsonData.id == PrivateVoiceChatLogId.SendApply)
			{
				// プロフィールP-Upだして確認させる
				var popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user");
				popup.Initialize(jsonData.to_uuid, ProfilePopup.Mode.Normal);
			}
			else if (jsonData.id == PrivateVoiceChatLogId.RecvApply)
			{
				PrivateVoiceChatManager.Instance.RecvApply(jsonData.from_uuid, jsonData.channelId);
			}
		}

		public void OnClickUserProfile()
		{
			// Only comment nodes with a character uuid open a profile.
			if ((logNodeData.log_node_type != LogNodeType.Comment) ||
				string.IsNullOrEmpty(logNodeData.character_uuid))
			{
				return;
			}
			var popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user");
			popup.Initialize(logNodeData.character_uuid, ProfilePopup.Mode.Normal);
		}

		public void OnClickProfileTradePopUserProfile()
		{
			var jsonData = JsonUtility.FromJson<NameCardTradeLogInfo>(logNodeData.text);

			// Nothing opens when the JSON gives no object or no to_uuid.
			if (jsonData == null ||
				string.IsNullOrEmpty(jsonData.to_uuid))
			{
				return;
			}

			var popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user");
			popup.Initialize(jsonData.to_uuid, ProfilePopup.Mode.Normal);
		}

		/// <summary>
		/// Called by the action set up in UpdateUIProfileTradeRecv; re-parses the stored text and
		/// passes it with the received-trade layout.
		/// </summary>
		public void OnClickProfileTradePop()
		{
			var jsonData = JsonUtility.FromJson<NameCardTradeLogInfo>(logNodeData.text);

			NameCardTradeManager.Instance.ProfileTradePop(jsonData, ui_profileTradeRecv);
		}

		/// <summary>
		/// Opens the author's profile in the mode that sends a private text chat request at once.
		/// </summary>
		public void OnClickMessageRequest()
		{
			//直接名刺リクエストを飛ばす
			var popup = (ProfilePopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Profile_user", true, false);
			popup.Initialize(logNodeData.character_uuid, ProfilePopup.Mode.DirectRequestPrivateTextChat);
		}

		public void OnClickMessageRepy()
		{

			//-----------------------------------------------
			//プロフィールデータ要求コメントを発信
			//-----------------------------------------------
			if (AppConfig.projectId != AppConfig.ProjectId.Life)
			{
				// Outside the Life project, a private text chat request RPC is sent from the
				// player's uuid ("" when unknown) to the comment's author.
				NetworkPlayerManager.Instance.SelfAvatar.RpcSend_PrivateTextChat_Request(UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "", logNodeData.character_uuid);
			}


			//チャット真ん中のタブ切り替え処理
			UiPileupTab tab_pr = null;
			UiPileupTab tab_prud = null;
			var pileup_tab_menu = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog).GetComponent<PileupTabMenu>();
			// If several tabs carry the same flag, the last one found is used.
			foreach (UiPileupTab pr in pileup_tab_menu.pileupTabs)
			{
				if (pr.pileupTabFlag == PileupTabFlag.Private)
				{
					tab_pr = pr;
				}
				else if (pr.pileupTabFlag == PileupTabFlag.PrivateUserList)
				{
					tab_prud = pr;
				}
			}

			// The tabs are switched only when both the private tab and the private user list tab
			// exist; the direct chat target is set first so the pressed tab shows this author.
			if (tab_pr != null && tab_prud != null)
			{
				
				UiRTDirectTextChatLog.Instance.SetUserUUID(logNodeData.character_uuid, logNodeData.account_name);
				pileup_tab_menu.OnPressTab(tab_pr, tab_prud);
			}
		}

		public void OnClickReport()
		{
			// Reporting needs a body Text and a non-empty msg_uuid; UserNameText is a string
			// defaulting to "", so that test passes unless it is set to null.
			if (ui_comment.UserNameText != null && ui_comment.BodyOf != null && string.IsNullOrEmpty(logNodeData.msg_uuid) == false)
			{
				var popup = (ReportTextEdit)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/Report", true, false);
				// NodeParent's grandparent transform is passed along with the resolved name and
				// the body as shown, word-filtered and coloured.
				popup.Initialize(ReportTextEdit.ReportType.Chat,
								 logNodeData.character_uuid,
								 logNodeData.msg_uuid,
								 ui_comment.NodeParent.parent.parent,
								 ui_comment.UserNameText,
								 ui_comment.BodyOf.text
								);
			}
		}

	}
}
