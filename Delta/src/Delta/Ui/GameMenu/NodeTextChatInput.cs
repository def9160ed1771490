/*
 * Drives the text-chat input panel: it wires the panel's buttons and input field, opens and closes
 * the view, and turns typed text into a chat, whisper or command send. A send goes OnSend (gates
 * and rate limit), then SendChatMessage (connection, length and command handling, JSON building),
 * then SendChat (network call, counting and clearing the field). The rate-limit counters are
 * shared between AddInputCount, which raises them after each send, Update, which decays them over
 * time, IsRestriction, which reads them, and RestrictionTime, which clears them after a lockout.
 * While the input field has focus, Update keeps this class's name registered in MoveController's
 * EnableControlStacker; closing the panel removes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core;
using Delta.Core.GameTime;
using Delta.Core.Language;
using Delta.Avatar;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Ui.Title;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Core.Utility;
using MoveController = Delta.Device.MoveController;

using IwSdk.Common.Constant;
using Enum = System.Enum;
using UnityEngine.EventSystems;

namespace Delta.Ui.GameMenu
{
	/// <summary>
	/// テキストチャット入力
	/// </summary>
	public class NodeTextChatInput : NodeBase
	{
		/// <summary>
		/// Inspector-assigned bundle of the input field and buttons; every use null-checks it or
		/// its members first, except OnEndEdit and OnClickSend.
		/// </summary>
		[SerializeField]
		TCInputUIRef textChatInput;
		#region Private

		/// <summary>
		/// チャットレート規制上限
		/// </summary>
		int tc_Continuous_Max = 5;
		/// <summary>
		/// チャットレート規制時間
		/// </summary>
		float tc_Continuous_Time = 3f;

		/// <summary>
		/// 同じチャットレート規制数
		/// </summary>
		const int TC_SAME_CONTINUOUS_MAX = 5;
		/// <summary>
		/// 同じチャットレート規制時間		
		/// </summary>
		const float TC_SAME_CONTINUOUS_TIME = 10.0f;

		/// <summary>
		/// レート規制解除時間
		/// </summary>
		const float TC_RESTRICTIONTIME = 30.0f;

		/// <summary>
		/// キャラクター入力上限 LIVE
		/// </summary>
		const int TC_CHARACTER_LIMIT_LIVE = 100;

		/// <summary>
		/// キャラクター入力上限	TALK
		/// </summary>
		const int TC_CHARACTER_LIMIT_TALK = 100;

		/// <summary>
		/// チャットレート規制に対する現在の同じチャット文字
		/// </summary>
		private string sameOldChatText = "";

		/// <summary>
		/// チャットレート規制に対する現在の入力回数
		/// </summary>
		private uint inputCount = 0;

		/// <summary>
		/// チャットレート規制に対する現在の連続入力回数
		/// </summary>
		int continuousNum = 0;
		/// <summary>
		/// チャットレート規制に対する連続入力回数
		/// </summary>
		float continuousTimer = 0.0f;


		/// <summary>
		/// チャットレート規制に対する同じ文章の入力回数
		/// </summary>
		int sameContinuousNum = 0;
		/// <summary>
		/// チャットレート規制に対する同じ文章の入力回数
		/// </summary>
		float sameContinuousTimer = 0.0f;

		/// <summary>
		/// チャットレート規制解除フラグ
		/// </summary>
		bool isRestriction = false;

		/// <summary>
		/// チャットの送信間にかなり時間がかかる
		/// </summary>
		bool writing = false;

		/// <summary>
		/// 送信先のUUID
		/// </summary>
		[Header("返信先UUID")]
		public string toUUID = "";

		/// <summary>
		/// 送信先のUserId
		/// </summary>
		private ulong? userId = null;
		/// <summary>
		/// チャットログ強制不通.
		/// </summary>
		private bool _isNotConect = false;
		/// <summary>
		/// 送信先のタイプ
		/// </summary>
		private ClientReceiver.ChannelType textChatType = ClientReceiver.ChannelType.C_WORLD;
		/// <summary>
		/// チャット入力を閉じた時の処理
		/// </summary>
		private Action closeAction;

		/// <summary>
		/// テキストチャットモードのビュー
		/// </summary>
		[SerializeField]
		GameObject viewObject = null;

		/// <summary>
		/// Button that hides the reply-target name panel so later sends stop going to toUUID.
		/// </summary>
		[Header("宛名解除ボタン")]
		[SerializeField]
		UiColliderNode toClose = null;

		/// <summary>
		/// The active state of this text's parent object marks whether a reply target is set:
		/// OnSend sends to toUUID only while that parent is active in the hierarchy.
		/// </summary>
		[Header("返信先名前入力個所Text")]
		public Text toNameText = null;

		/// <summary>
		/// Indexed by the integer value of the channel type; only the entry for the current type
		/// has its button shown.
		/// </summary>
		[SerializeField]
		NodeTextChat.TCInputTypeSwitch[] typeSwitch = null;
		#endregion
		#region Public

		/// <summary>
		/// テキストチャットログをデータの送受信なしでクライアント内部で作成する
		/// </summary>
		public bool setNotConect { set { _isNotConect = value; } }
		public GameObject ViewObject { get { return viewObject; } }
		
		/// <summary>
		/// Called by OnAddress with the channel type as it was before the WORLD/GUILD toggle.
		/// </summary>
		public Action<ClientReceiver.ChannelType> ChangeInputTypeNode { get; set; } = null;
		/// <summary>
		/// 自分のテキストチャットの吹き出し
		/// </summary>
		[Header("自分のテキストチャットの吹き出し")]
		[SerializeField]
		TextChatText _localLog = null;

		/// <summary>
		/// チャットを送った時にコンテンツ間でtrueにしてテキストチャットログ表示の名前を区別する
		/// </summary>
		public bool withChatBox = false;
		#endregion
		#region Protected
		#endregion

		#region Private Method
		/// <summary>
		/// 初期化
		/// </summary>
		void Awake()
		{
			// 参照を取得
			if (textChatInput != null)
			{
				// Each button is initialized before its action is assigned, and each is skipped on
				// its own if unassigned.
				if (textChatInput.btnClose != null)
				{
					textChatInput.btnClose.Initialize();
					textChatInput.btnClose.ButtonAction = OnClose;
				}

				if (textChatInput.btnSend != null)
				{
					textChatInput.btnSend.Initialize();
					textChatInput.btnSend.ButtonAction = OnClickSend;
				}

				if (textChatInput.btnAddress != null)
				{
					textChatInput.btnAddress.Initialize();
					textChatInput.btnAddress.ButtonAction = OnAddress;
				}

				if (textChatInput.btnLog != null)
				{
					textChatInput.btnLog.Initialize();
					textChatInput.btnLog.ButtonAction = OnLog;
				}

				if (textChatInput.ifMessage != null)
				{
					// Unsubscribed again in OnDestroy so the field does not keep calling into a
					// destroyed component.
					textChatInput.ifMessage.onValidateInput += ValidateInput;
					// The placeholder is cast to Text; the null check only catches an unset
					// placeholder.
					Text uitext = (Text)textChatInput.ifMessage.placeholder;
					if (uitext != null)
					{
						uitext.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_7_1");
					}
				}

				if (toClose != null)
				{
					toClose.ButtonAction = ToChatClose;
				}
				// Starts with no reply target, so a fresh panel sends to the channel instead of to
				// toUUID.
				if(toNameText?.transform?.parent?.gameObject!=null) toNameText.transform.parent.gameObject.SetActive(false);
			}
			// The view starts hidden; OpenTextChatInput shows it.
			if (ViewObject != null)
				ViewObject.SetActive(false);
		}

		/// <summary>
		/// Sets the sliding limit used by IsRestriction: with the defaults, five sends are allowed,
		/// and a sixth within three seconds of the window starting is refused.
		/// </summary>
		public void SetTextChatContinuousRate(float time = 3f, int count = 5)
		{
			tc_Continuous_Time = time;
			tc_Continuous_Max = count;
		}
		void Update()
		{
			// The own-message bubble counts down only while shown and not flagged as another's; it
			// hides once its timer reaches zero.
			if (_localLog != null && _localLog.showFlag && !_localLog._otherFlag)
			{
				_localLog.showTimer -= Time.deltaTime;
				if (_localLog.showTimer <= 0f)
				{
					_localLog.HideText();
				}
			}
			// Decay is paused during a lockout; RestrictionTime clears all counters when the
			// lockout ends.
			if (!isRestriction)
			{
				// inputCount is only reset by RestrictionTime, so once anything has been sent this
				// stays true until a lockout ends.
				if (inputCount > 0)
				{
					if (continuousNum > 0)
					{
						// The window starts timing at the first counted send, not the latest one:
						// sends at 0 s and 2.9 s are both cleared together at 3 s.
						continuousTimer += Time.deltaTime;
						if (continuousTimer >= tc_Continuous_Time)
						{
							continuousNum = 0;
							continuousTimer = 0.0f;
						}
					}
					if (sameContinuousNum > 0)
					{
						sameContinuousTimer += Time.deltaTime;
						// After ten seconds the tracked text is also forgotten, so the next send
						// becomes the new text to compare against.
						if (sameContinuousTimer >= TC_SAME_CONTINUOUS_TIME)
						{
							sameContinuousTimer = 0.0f;
							sameContinuousNum = 0;
							sameOldChatText = "";
						}
					}
				}
			}
			// Focus tracking runs only while the view is shown, or when there is no view object at
			// all.
			if (ViewObject == null || (ViewObject != null && ViewObject.activeSelf))
			{
				var inputField = textChatInput?.ifMessage;
				if (inputField != null && this.gameObject.activeSelf)
				{
					if (!inputField.isFocused)
					{
						// Removing or adding the same key every frame keeps the stacker entry
						// matching the current focus state.
						MoveController.Instance.EnableControlStacker.Remove(nameof(NodeTextChatInput));
					}
					else
					{
						MoveController.Instance.EnableControlStacker.Add(nameof(NodeTextChatInput));
					}
				}
			}
		}

		/// <summary>
		///破棄
		/// </summary>
		private void OnDestroy()
		{
			if (textChatInput?.ifMessage != null)
			{
				textChatInput.ifMessage.onValidateInput -= ValidateInput;
			}
		}

		/// <summary>
		/// 入力時のバリデーション
		/// </summary>
		/// <param name="text"></param>
		/// <param name="index"></param>
		/// <param name="addedChar"></param>
		/// <returns></returns>
		private char ValidateInput(string text, int index, char addedChar)
		{
			// 表示できない文字は入力不可にする
			if (!WordChecker.IsDisplayable(addedChar))
			{
				// Returning '\0' makes Unity's InputField drop the typed character.
				return '\0';
			}

			return addedChar;
		}

		#region Public Method

		/// <summary>
		/// テキストチャット入力モードを開く
		/// </summary>
		public void OpenTextChatInput(ClientReceiver.ChannelType _type, ulong? _id = null, Action _closeAction = null)
		{
			//ボタンのオンを切り替え
			int typeInt = (int)_type;
			// The switch update is skipped when the array is too short for this type's index; the
			// type is still stored below.
			if (typeSwitch != null && typeSwitch.Length > typeInt)
			{
				for (int i = 0; i < typeSwitch.Length; i++)
				{
					typeSwitch[i].btn?.SetActive(false);
				}
				typeSwitch[typeInt].btn?.SetActive(true);
			}

			// The recipient user id is used only when the type is C_PERSONAL; closeAction runs
			// when the close button is pressed.
			userId = _id;
			textChatType = _type;
			closeAction = _closeAction;

			if (!viewObject.activeSelf)
				viewObject.SetActive(true);
		}

		/// <summary>
		/// テキストチャット入力モードを閉じる
		/// </summary>
		public void CloseTextChatInput()
		{
			// Clears the reply target before the view closes, so the next open starts without one.
			if (toNameText?.transform?.parent?.gameObject != null)
				toNameText.transform.parent.gameObject.SetActive(false);
			StartCoroutine(CloseTextChatInputAsync());
		}

		public void ToChatClose(UiColliderBase uicol)
		{
			if (toNameText?.transform?.parent?.gameObject != null)
				toNameText.transform.parent.gameObject.SetActive(false);
		}

		/// <summary>
		/// Clears the field, plays the close animation to completion, then hides the view and
		/// releases the movement-control key.
		/// </summary>
		private IEnumerator CloseTextChatInputAsync()
		{
			// チャット欄をクリア
			if (textChatInput != null && textChatInput.ifMessage != null)
			{
				textChatInput.ifMessage.text = string.Empty;
			}

			if (viewObject.activeSelf)
			{
				var animator = viewObject.GetComponent<Animator>();
				if (animator != null)
				{
					// Waits frame by frame until the layer-0 state reaches normalizedTime 1,
					// meaning the clip has played once through.
					animator.Play("TextChat_Close");
					AnimatorStateInfo mot;
					do
					{
						yield return null;
						mot = animator.GetCurrentAnimatorStateInfo(0);
					}
					while (mot.normalizedTime < 1.0f);
				}

				viewObject.SetActive(false);

			}
			// Released even when the view was already hidden, so a closed panel never leaves the
			// key registered.
			MoveController.Instance.EnableControlStacker.Remove(nameof(NodeTextChatInput));

			yield return null;
		}

		/// <summary>
		/// 送信をキャンセルして閉じるを押した時の動作
		/// </summary>
		/// <param name="uicol"></param>
		public void OnClose(UiColliderBase uicol)
		{
			// The caller's callback runs before the panel starts closing.
			if (closeAction != null)
				closeAction();
			CloseTextChatInput();
		}

		/// <summary>
		/// チャット欄から送信する
		/// </summary>
		public void OnEndEdit(bool ui_Keyboard_Enter = false)
		{
			var str = textChatInput.ifMessage.text;

			// Because | binds tighter than &&, this sends when the text is non-empty and either
			// Return is held or the on-screen keyboard's Enter was used.
			if (str != string.Empty && Input.GetKey(KeyCode.Return) | ui_Keyboard_Enter)
				OnSend(str);
		}

		/// <summary>
		/// チャット欄から送信する
		/// </summary>
		public void OnClickSend(UiColliderBase uicol)
		{
			var str = textChatInput.ifMessage.text;

			OnSend(str);
		}

		/// <summary>
		/// Textチャット送信
		/// </summary>
		/// <param name="chatMessage">送信するテキスト</param>
		public void OnSend(string chatMessage)
		{
			// In this cloud-gaming project configuration chat is turned off: the title UI is
			// disabled and nothing is sent.
			if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
			{
				TitleUi.Disabled();
				return;
			}
			if(textChatInput == null || textChatInput.ifMessage == null)
			{
				Debug.Log($"Not found chat input field.");
				return;
			}

			
			// 送信中は何もしない
			if (writing) return;

			// Checked before sending, so the send that reaches a limit still goes out and the next
			// one is refused.
			if (IsRestriction())
			{
				NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.Restriction, "");
				// Only the first refused send starts the 30-second lockout; later refusals just
				// show the error again.
				if (!isRestriction)
				{
					StartCoroutine(RestrictionTime());
					isRestriction = true;
				}
				return;
			}
			if(withChatBox)
			{
				PileupTabMenu pileupTabMenu = MainMenu.Instance.PileUp.GetPileupTabMenu(PileUpArea.Type.ChatLog, PileUpArea.SubType.None);
				// With the chat box open on a private tab, the message goes to the user selected
				// in the direct chat log, without a name.
				if (pileupTabMenu != null && pileupTabMenu.currentTab != null && pileupTabMenu.currentTab.pileupTabFlag == PileupTabFlag.Private)
				{
					SendChatMessage(chatMessage, SingletonMonoBehaviour<UiRTDirectTextChatLog>.Instance.userUUID, "", false);
				}
				else
				{
					SendChatMessage(chatMessage);
				}
			}
			else
			{
				// Outside the chat box, a visible reply-target panel sends to toUUID using the
				// shown name.
				if(toNameText?.transform?.parent?.gameObject?.activeInHierarchy == true)
				{
					SendChatMessage(chatMessage, toUUID, toNameText?.text??"");
				}
				else
				{
					SendChatMessage(chatMessage);
				}
			}
		}

		/// <summary>
		/// 宛名入力の切り替え
		/// </summary>
		/// <param name="uicol"></param>
		public void OnAddress(UiColliderBase uicol)
		{
			Debug.Log(textChatType);
			// Toggles only between WORLD and GUILD; any other channel type stays as it is, but the
			// switch buttons are refreshed anyway.
			ChangeInputTypeNode?.Invoke(textChatType);
			//ボタンのオンを切り替え
			if (textChatType == ClientReceiver.ChannelType.C_WORLD)
			{
				textChatType = ClientReceiver.ChannelType.C_GUILD;
			}
			else if (textChatType == ClientReceiver.ChannelType.C_GUILD)
			{
				textChatType = ClientReceiver.ChannelType.C_WORLD;
			}
			Debug.Log(textChatType);
			//ボタンのオンを切り替え

			int typeInt = (int)textChatType;
			if (typeSwitch != null && typeSwitch.Length > typeInt)
			{
				for (int i = 0; i < typeSwitch.Length; i++)
				{
					typeSwitch[i].btn?.SetActive(false);
				}
				typeSwitch[typeInt].btn?.SetActive(true);
			}
		}

		/// <summary>
		/// チャットログ起動
		/// </summary>
		/// <param name="uicol"></param>
		public void OnLog(UiColliderBase uicol)
		{
		}

		/// <summary>
		/// チャット送信の回数を追加、連続送信と同じチャットの検査
		/// </summary>
		void AddInputCount(string text)
		{
			// Clears the in-flight flag set by SendChat, then counts the send for both limits.
			writing = false;
			inputCount++;

			continuousNum++;

			// Only the first text of a window is tracked: A, A, B counts 2, and B is not counted
			// because A is still tracked; the count restarts once Update forgets A after ten
			// seconds.
			if (text.Equals(sameOldChatText))
			{
				sameContinuousNum++;
			}
			else
			{
				if (string.IsNullOrEmpty(sameOldChatText))
				{
					sameOldChatText = text;
					sameContinuousNum++;
				}
			}
		}

		/// <summary>
		/// チャット送信制限
		/// </summary>
		/// <returns>チャット送信制限状態</returns>
		bool IsRestriction()
		{
			//すでに
			if (isRestriction) return true;

			//レート送信が多い
			if (continuousNum >= tc_Continuous_Max) return true;

			//同じチャットを連続で送信
			if (sameContinuousNum >= TC_SAME_CONTINUOUS_MAX) return true;

			// Both limits use >=, so reaching the maximum count already locks the next send.
			return false;
		}

		/// <summary>
		/// チャットを送信制限の解除
		/// </summary>
		/// <returns></returns>
		IEnumerator RestrictionTime()
		{
			//指定の時間
			yield return new WaitForSeconds(TC_RESTRICTIONTIME);

			//解除
			isRestriction = false;
			// Clears every counter and the tracked text, so the next send starts fresh windows.
			inputCount = 0;
			continuousNum = 0;
			continuousTimer = 0;
			sameContinuousTimer = 0;
			sameContinuousNum = 0;
			sameOldChatText = "";
		}

		/// <summary>
		/// 文字数制限チェック(100文字)
		/// </summary>
		/// <param name="_str"></param>
		/// <returns></returns>
		bool CheckCharactersLimit(string _str)
		{
			// A message of exactly 100 characters is accepted; 101 is rejected with LimitOver.
			return _str.Length <= TC_CHARACTER_LIMIT_TALK;
		}

		/// <summary>
		/// 全体チャットコマンド（/all と /eventall）のみの入力のとき
		/// コマンドの後ろにスペースを付けた文字列にする
		/// </summary>
		/// <param name="_msg"></param>
		/// <returns></returns>
		string CommandMessageCheck(string _msg)
		{
			// A message made only of the command gains a trailing space so the later
			// StartsWith("/all ") and StartsWith("/eventall ") checks match it.
			string modifyMessage = _msg;

			if (string.IsNullOrEmpty(modifyMessage))
			{
				return _msg;
			}

			// The message is empty after removing every "/all", so it is one or more copies of the
			// command: "/all" or "/all/all" both become "/all ".
			if (string.IsNullOrEmpty(modifyMessage.Replace("/all", "")))
			{
				modifyMessage = "/all" + " ";
			}
			else if (string.IsNullOrEmpty(modifyMessage.Replace("/eventall", "")))
			{
				// "/eventall" holds no "/all" substring, so it fails the first test and reaches
				// this one.
				modifyMessage = "/eventall" + " ";
			}

			return modifyMessage;
		}
		/// <summary>
		/// チャットメッセージ送信
		/// </summary>
		/// <param name="_msg">チャットメッセージ</param>
		/// <param name="isSystemMessage"></param>
		/// <param name="touuid"></param>
		/// <param name="toname"></param>
		/// <param name="isBehaviorMessage">行動シナリオかどうか(吹き出し生成用)</param>
		void SendChatMessage(string _msg, string touuid = "", string toname = "", bool isSystemMessage = false, bool isBehaviorMessage = false)
		{
			// Cleared only by the /areamove command, which hides the local bubble for that send.
			bool isSelfPlayIcon = true;
			// ネットワーク接続チェック
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.NotConection, _msg);
				// Once set, every later send fails with RealNotConection until setNotConect clears
				// it, even after the network comes back.
				_isNotConect = true;
				return;
			}
			if (_isNotConect)
			{
				NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.RealNotConection, _msg);
				return;
			}
			if (_msg != string.Empty)
			{
				if (CheckCharactersLimit(_msg))
				{
					// プレイヤー名
					var myname = UserInfoManager.Instance?.myProfileData?.accountName ?? "";
					//TCチャット表示用UUID生成
					string chardata = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
					// The message id is the string hash of "<characterUuid>-<game unix time>",
					// written as a decimal number.
					var dm = String.Format("{0}-{1}", chardata, GameTimeManager.Instance.GetGameUnixTime()).GetHashCode().ToString();

					// Command completion runs after the length check, so "/all" counts as four
					// characters.
					_msg = CommandMessageCheck(_msg);
					var msg = new IWClient.TextChatMessage(dm, _msg, touuid, chardata, toname, myname, isSystemMessage, isBehaviorMessage);
					var send_json = JsonUtility.ToJson(msg);

					// EventTicketで参加判定　0:UserState.UserTicketなし　1＝UserState.UserTicketあり
					byte isSendAllParallelWorld = 0;

					// eventallかどうか
					bool eventallflag = false;

					// Chat commands are only read in the ticket flow; elsewhere text such as "/all
					// x" is sent as plain chat.
					if (AppConfig.flowType == AppConfig.FlowType.Ticket)
					{
						//担当者のときのみ
						IW_AuthorityType type = UserInfoManager.Instance?.userRoomAuthority ?? IW_AuthorityType.eComUse;
						EventTicketInfo eventTicketInfo = UserInfoManager.Instance?.eventTicketInfo;
						// /parallelmove is handled locally and never sent: it needs manager
						// authority, an open parallel area, that the sender is not already a
						// parallel member, and a non-negative integer id.
						if (_msg.StartsWith("/parallelmove ") && type == IW_AuthorityType.eManager)
						{
							//パラレルワールド開けてなければ処理しない
							if (!SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel)
							{
								PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
								popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_1_1"), rebootTitle: true);
								return;
							}
							//自分がパラレルワールドメンバーのときは処理しない
							foreach (var b in SingletonMonoBehaviour<RoomInfoManager>.Instance?.roomInfo?.parallelCharacters ?? null)
							{
								if (b == chardata)
								{
									PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
									popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_2_1"), rebootTitle: true);

									return;
								}
							}
							string move_id = _msg.Replace("/parallelmove ", "");
							int move_num;
							// For example, "/parallelmove 3" gives move_id "3" and move_num 3;
							// "/parallelmove x" or "-1" shows an error popup instead.
							if(!int.TryParse(move_id, out move_num) || move_num < 0)
							{
								PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
								popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_3_1"), rebootTitle: true);

								return;
							}
							SingletonMonoBehaviour<RoomInfoManager>.Instance.nextParallelID = move_num;

							SingletonMonoBehaviour<RoomInfoManager>.Instance.parallelAreaMoveFlag = true;
							AreaDetail areaDetail = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AreaDetail", false) as AreaDetail;
							// The area popup is scaled to zero so it is not seen; it is opened
							// only to run GoWorld toward the chosen parallel id.
							areaDetail.transform.localScale = Vector3.zero;
							areaDetail.isFocusClose = true;

							EventAreaInfo eventAreaInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo;
							areaDetail.InitializeEventAreaInfo(eventAreaInfo, null, move_num, null);

							areaDetail.GoWorld();
							return;
						}

						//送信先がパラレル入ってる場合送る側からでもタグ処理できるように
						if (touuid != "" && SingletonMonoBehaviour<RoomInfoManager>.Instance._nowEventAreaInfo.isParallel)
						{
							var parallelArray = SingletonMonoBehaviour<RoomInfoManager>.Instance?.roomInfo?.parallelCharacters;
							var arry = parallelArray ?? null;
							if (arry != null)
							{
								foreach (string pera in arry)
								{
									if (touuid == pera)
									{
										isSendAllParallelWorld = 1;
										break;
									}
								}
							}
						}

						// areamoveコマンド
						if (touuid != "" && _msg.StartsWith("/areamove") && type == IW_AuthorityType.eManager)
						{
							// /areamove requires the target to be among the avatars currently
							// under OtherList, matched by CharacterID.
							Transform objParent = SingletonMonoBehaviour<OtherAvatarManager>.Instance.OtherList.transform;
							if (objParent != null)
							{
								bool checkUUID = false;
								foreach (Transform avatar in objParent)
								{
									if (avatar.GetComponent<MunObjSync>().CharacterID == touuid)
									{
										checkUUID = true;
										break;
									}
								}

								if (!checkUUID)
								{
									PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
									popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_4_1"), rebootTitle: true);

									return;
								}
							}

							var move_id = _msg.Replace("/areamove", "");
							var temp_id = "";
							// Reads the room id up to the first space, skipping one leading space:
							// "/areamove abc def" leaves " abc def", giving "abc".
							for (var i = 0; i < move_id.Length; i++)
							{
								var s = move_id.Substring(i, 1);

								// スペースが入ったらスキップ
								if (s == " ")
								{
									if (i == 0) continue;
									break;
								}
								temp_id += s;
							}

							if (eventTicketInfo == null)
							{
								PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
								popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_5_1"), rebootTitle: true);
								return;
							}

							// The room id must match a roomUuid in the event ticket's area list,
							// or the command is refused with a popup.
							var ManagerCheck = false;
							foreach (var t in eventTicketInfo.eventAreaInfos)
							{
								string roomUuid = t?.roomUuid ?? "";
								if (temp_id == roomUuid)
								{
									ManagerCheck = true;
									break;
								}
							}

							if (!ManagerCheck)
							{
								PopupCommonOk popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
								popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_nodetextchatinput_6_1"), rebootTitle: true);

								return;
							}

							// ローカルログ表示なし
							isSelfPlayIcon = false;
							isSendAllParallelWorld = 1;
						}

						// 全体チャットコマンド
						if (_msg.StartsWith("/all ") && type == IW_AuthorityType.eManager)
						{
							// パラレルワールドチャット
							isSendAllParallelWorld = 1;
						}

						// 全体チャットコマンド
						if (_msg.StartsWith("/eventall ") && type == IW_AuthorityType.eManager)
						{
							// パラレルワールドを跨いだイベントワールド全体チャット
							eventallflag = true;
						}
					}

					// A recipient id is passed only for C_PERSONAL; SendChat whispers to it.
					ulong? toUserId = null;
					if (textChatType == ClientReceiver.ChannelType.C_PERSONAL)
					{
						// どのプレイヤーから来てるのか
						if (userId != null)
						{
							toUserId = userId;
						}
					}

					bool is_display = AppConfig.Instance.camViewType == 0;

					// チャンネルタイプをJSONに追加
					WordChecker.AddFieldString(ref send_json, ((int)textChatType).ToString());
					SendChat(toUserId, textChatType, _msg, send_json, is_display, isSendAllParallelWorld, eventallflag);

					// ローカルのログを表示
					if (_localLog && isSelfPlayIcon)
					{
						// The bubble shows the text without its command prefix, e.g. "/all hello"
						// displays as "hello".
						if (isSendAllParallelWorld == 1)
						{
							msg.text = _msg.Replace("/all ", "");
						}
						if (eventallflag)
						{
							msg.text = _msg.Replace("/eventall ", "");
						}
						// System messages are sent but never shown in the own bubble.
						if (!isSystemMessage)
						{
							_localLog.ShowText(msg.text,0,false, 5f);
						}
					}

				}
				else
				{
					// 文字数チェック
					NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.LimitOver, _msg);
					return;
				}
			}
			else
			{
				// 空文字
				NodeTextChat.ErrorSet(NodeTextChat.TCInputErrorType.NotTyping, _msg);
			}
		}

		/// <summary>
		/// SendChatを直接呼び出さない
		/// </summary>
		/// <param name="userID">UserID番号</param>
		/// <param name="_type">チャットタイプ</param>
		/// <param name="chat_text">入力テキスト</param>
		/// <param name="send_json">送信json</param>
		/// <param name="is_display">UI表示がある</param>
		/// <param name="eventallflag">全部ワールドに送信</param>
		private void SendChat(ulong? userID, ClientReceiver.ChannelType _type, string chat_text, string send_json, bool is_display = false, byte isSendAllParallelWorld = 0, bool eventallflag = false)
		{
			// Without a self avatar nothing is sent and writing stays false, so the next send is
			// not blocked.
			if (SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar == null)
			{
				Debug.LogWarning("NodeTextChat.SendChat Not found mun sync object. ");
				return;
			}
			//送信
			writing = true;

			// Branches on the textChatType field rather than the _type parameter; from
			// SendChatMessage the two are equal.
			if (textChatType == ClientReceiver.ChannelType.C_PERSONAL)
			{
				IWClient.Instance.Whisper(userID.Value, send_json);
			}
			else
			{
				IWClient.Instance.TextChat(_type, send_json, isSendAllParallelWorld, eventallflag);
			}

			SingletonMonoBehaviour<NetworkPlayerManager>.Instance?.SelfAvatar?.OnShowChatScrenn(textChatType, chat_text);

			// Every send that reaches the network is counted here, including system messages,
			// which skip OnSend's rate check.
			AddInputCount(chat_text);
			//クリーンアップ
			if (textChatInput != null && textChatInput.ifMessage != null)
			{

				textChatInput.ifMessage.text = string.Empty;
			}
		}
		/// <summary>
		/// システムメッセージを送る
		/// </summary>
		public void SystemMessage(string message, bool isBehaviorMessage = false)
		{
			// Goes straight to SendChatMessage, so it bypasses the writing gate and the rate-limit
			// check, but still needs a connection and the 100-character limit.
			SendChatMessage(message, "", "", true, isBehaviorMessage);
		}

		#endregion
		/// <summary>
		/// Serializable so its fields can be set in the inspector as one group.
		/// </summary>
		[System.Serializable]
		public class TCInputUIRef
		{
			public InputField ifMessage;
			public UiColliderBase btnClose;
			public UiColliderBase btnLog;
			public UiColliderBase btnSend;
			public UiColliderBase btnAddress;
			public UnityEngine.UI.Image addressIcon;
		}

		#endregion
		#region Const



		#endregion
	}
}
