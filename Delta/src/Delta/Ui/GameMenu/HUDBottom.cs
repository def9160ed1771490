/*
 * Drives the bottom HUD bar of the in-game menu. A fixed array of collider-callback buttons,
 * indexed by FooterType, is wired to its handlers once at initialization, and each button is shown
 * or hidden according to project ID, device type and cloud-gaming mode. Each handler toggles a
 * panel, popup or mode held by MainMenu, PopupManager or a camera or avatar manager, plays an OK
 * or cancel sound, and copies the open state into its button's look through SwitchButtonEnabled.
 * Opening the emote or purchase-history panel closes the other one, and BottomReset closes every
 * panel at once. Update keeps the private-chat indicators and the jump button in step with
 * voice-chat mode and chair use on every frame.
 */
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.GameMenu.VoiceChat;
using Delta.Ui.Title;
using Delta.VtClient.Gimmick;
using mmvv;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR;

namespace Delta.Ui.GameMenu {
	/// <summary>
	/// Initialize must run before any button works, because Once is the only place the handlers are
	/// attached to the buttons.
	/// </summary>
	public class HUDBottom : MenuSingleton<HUDBottom> {
		[System.Serializable]
		public class ShortCutInfo {
			public enum State {
				Close = 0,
				Open = 1,
			}

			public UiColliderCallbacker callbacker;
			public State state;
			public Image open;
			public Image close;
			public Text text;
			public GameObject tag;

			public Transform parentFrame;
			public Image iconFrameImage;

			public float frameHeight;
		}

		/// <summary>
		/// Each value is the index of its button in uis, so the numbers must match the order of the
		/// serialized array. Inserting or renumbering a value would wire handlers to the wrong
		/// buttons.
		/// </summary>
		public enum FooterType {
			Log = 0,
			Mic = 1,
			Emote = 2,
			Hacosco = 3,
			Camera = 4,
			TextChat = 5,
			PurchaseHistory = 6,
			Heart = 7,
			ChatLog = 8,
			UserList = 9,
			NameCard = 10,
			PrivateChat = 11,
			PrivateChatLife = 12,
			Jump = 13,
			EmoteBow = 14,
			EmoteRisingHands = 15,
			EmoteClaps = 16,
			GimmickEdit = 17,
			VRSeatedPlay = 18,
			ViewPoint = 19,
			HelpOpen = 20,
			LoudSpeaker = 21,
		}

		[SerializeField] NodeTextChat nodeTextChat;
		/// <summary>
		/// One button per FooterType slot. Many slots are used in Once, BottomReset and
		/// SetDispGimmickEdit without a null check, so those must be assigned in the inspector.
		/// Only the emote, jump and emote-shortcut slots are checked before their handlers are
		/// wired.
		/// </summary>
		[SerializeField, EnumNamedArray(typeof(FooterType))] UiColliderCallbacker[] uis;
		[SerializeField] GameObject cameraButtom;
		/// <summary>
		/// Private-chat indicator. It is shown together with sendLeave only while the voice-chat
		/// mode is Private, and Update enforces this in Life.
		/// </summary>
		[SerializeField] GameObject chatting;
		[SerializeField] Button emoteButton;
		[SerializeField] Button jumpButton;
		/// <summary>
		/// Leave button for a private voice chat. It gets a callback only in Life.
		/// </summary>
		[SerializeField] UiColliderCallbacker sendLeave;

		/// <summary>
		/// Set at the end of Once, so later Initialize calls skip the wiring.
		/// </summary>
		bool isInitialize = false;

		/// <summary>
		/// XR device name loaded by ToHacoscoMode.
		/// </summary>
		const string CARDBOARD = "Cardboard";

		[SerializeField] ShortCutInfo shortCutInfo;

		/// <summary>
		/// Runs Once only on the first call. The option argument is not used here.
		/// </summary>
		public override void Initialize(string option = null) {
			if (isInitialize) return;
			Once();
		}

		protected override void Once() {
			uis[(int)FooterType.Log].Callback = OnSelectLog;
			// The Emote, Jump and emote-shortcut slots may be empty, so their wiring is skipped
			// when they are unassigned.
			if (uis[(int)FooterType.Emote] != null) {
				uis[(int)FooterType.Emote].Callback = OnSelectEmote;
			}
			uis[(int)FooterType.Hacosco].Callback = OnSelectCameraHacoscoMode;
			uis[(int)FooterType.Camera].Callback = OnSelectCameraPhotoMode;
			uis[(int)FooterType.TextChat].Callback = OnSelectTextChatInput;
			uis[(int)FooterType.PurchaseHistory].Callback = OnSelectPurchaseHistory;
			uis[(int)FooterType.Heart].Callback = OnSelectHeart;
			uis[(int)FooterType.ChatLog].Callback = OnSelectChatLog;
			uis[(int)FooterType.UserList].Callback = OnSelectUserList;
			uis[(int)FooterType.NameCard].Callback = OnSelectNameCard;
			uis[(int)FooterType.PrivateChat].Callback = OnSelectPrivateChat;
			// Both private-chat buttons share one handler. Which of the two is visible depends on
			// the project branch below.
			uis[(int)FooterType.PrivateChatLife].Callback = OnSelectPrivateChat;
			if (uis[(int)FooterType.Jump] != null) {
				uis[(int)FooterType.Jump].Callback = OnSelectJump;
			}
			if (uis[(int)FooterType.EmoteBow] != null) {
				uis[(int)FooterType.EmoteBow].Callback = OnSelectEmoteBow;
			}
			if (uis[(int)FooterType.EmoteRisingHands] != null) {
				uis[(int)FooterType.EmoteRisingHands].Callback = EmoteRisingHands;
			}

			if (uis[(int)FooterType.EmoteClaps] != null) {
				uis[(int)FooterType.EmoteClaps].Callback = EmoteClaps;
			}

			if (uis[(int)FooterType.GimmickEdit] != null) {
				uis[(int)FooterType.GimmickEdit].Callback = OnGimmickEdit;
			}

			if (chatting != null) {
				chatting.SetActive(false);
			}

			if (sendLeave != null) {
				sendLeave.gameObject.SetActive(false);
			}

			// The shortcut frame starts open, with its tag and frame image hidden.
			if (shortCutInfo != null) {
				shortCutInfo.tag.SetActive(false);
				shortCutInfo.iconFrameImage.enabled = false;
				SetShortCutState(ShortCutInfo.State.Open);
			}

			// The Hacosco button starts hidden for every project and device, and no later step in
			// Once shows it again.
			uis[(int)FooterType.Hacosco].gameObject.SetActive(false);



			//projectごとに表示UI切り替え
			if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
				uis[(int)FooterType.PurchaseHistory].gameObject.SetActive(true);
				uis[(int)FooterType.Heart].gameObject.SetActive(false);
				uis[(int)FooterType.HelpOpen].gameObject.SetActive(false);
				// In Pike, the viewpoint toggle is shown only on this device branch. Its highlight
				// starts on when the saved view type is Fps, which is the same rule
				// OnSelectViewPoint follows.
				if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VRHMD
					&& !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D) {
					//3DUIでなければ前後移動ボタンを表示する
					uis[(int)FooterType.ViewPoint].Callback = OnSelectViewPoint;
					uis[(int)FooterType.ViewPoint].gameObject.SetActive(true);
					bool _state = AppConfig.Instance.camViewType == (int)CameraViewType.Fps;
					SwitchButtonEnabled(FooterType.ViewPoint, _state);
				}
				else {
					uis[(int)FooterType.ViewPoint].gameObject.SetActive(false);
				}
			}
			else {
				uis[(int)FooterType.PurchaseHistory].gameObject.SetActive(false);
				uis[(int)FooterType.Heart].gameObject.SetActive(true);
				uis[(int)FooterType.ViewPoint].gameObject.SetActive(false);
			}

			//projectごとにコミュニケーションに関するUI表示切り替え
			if (AppConfig.projectId == AppConfig.ProjectId.Life) {
				uis[(int)FooterType.NameCard].gameObject.SetActive(true);
				uis[(int)FooterType.PrivateChat].gameObject.SetActive(false);
				uis[(int)FooterType.PrivateChatLife].gameObject.SetActive(true);
				// sendLeave is used here without a null check, so Life scenes must assign it.
				sendLeave.Callback = OnSendLeave;
			}
			else {
				uis[(int)FooterType.NameCard].gameObject.SetActive(false);
				uis[(int)FooterType.PrivateChat].gameObject.SetActive(false);
				uis[(int)FooterType.PrivateChatLife].gameObject.SetActive(false);
			}

			if (uis[(int)FooterType.ChatLog] != null) {
				uis[(int)FooterType.ChatLog].gameObject.SetActive(false);
			}

			//デバイスに応じてボタン切り替え
			if (uis[(int)FooterType.TextChat] != null) {
				uis[(int)FooterType.TextChat].gameObject.SetActive(false);
			}
			if (uis[(int)FooterType.Heart] != null) {
				uis[(int)FooterType.Heart].gameObject.SetActive(false);
			}
			// VRSeatedPlay is hidden on the same device branch that shows ViewPoint, and shown
			// everywhere else.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VRHMD
				&& !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D) {
				uis[(int)FooterType.VRSeatedPlay].gameObject.SetActive(false);
			}
			else {
				uis[(int)FooterType.VRSeatedPlay].gameObject.SetActive(true);
			}

			//クラウドゲーミングならカメラボタンを表示しない
			if (AppConfig.IsCloudGaming) {
				HideCameraButton();
			}

			// These three slots are used unchecked in Pike, so they must be assigned there.
			if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
				uis[(int)FooterType.EmoteRisingHands].gameObject.SetActive(false);
				uis[(int)FooterType.EmoteClaps].gameObject.SetActive(false);
				uis[(int)FooterType.Jump].gameObject.SetActive(false);
			}

			isInitialize = true;
		}

		/// <summary>
		/// Polled on every frame. Both checks change the UI only when the current state differs
		/// from the target, so SetActive and interactable are not reassigned on each frame.
		/// </summary>
		private void Update() {
			//ライフはプライベートチャット関連
			if (AppConfig.projectId == AppConfig.ProjectId.Life && chatting != null && sendLeave != null) {
				// Before login the mode counts as Normal, which hides the private-chat indicator
				// and the leave button.
				var _mode = UserInfoManager.VoiceChatMode.Normal;
				if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.LoggedIn) {
					_mode = SingletonMonoBehaviour<UserInfoManager>.Instance.GetVoiceChatMode();
				}
				if (chatting.activeSelf && _mode != UserInfoManager.VoiceChatMode.Private) {
					chatting.SetActive(false);
					sendLeave.gameObject.SetActive(false);
				}
				else if (!chatting.activeSelf && _mode == UserInfoManager.VoiceChatMode.Private) {
					chatting.SetActive(true);
					sendLeave.gameObject.SetActive(true);
				}
			}

			//空いす共通機能：空いす使用中はジャンプしない
			if (MoveManager.Instance != null && jumpButton.interactable != !MoveManager.Instance.OnChair) {
				jumpButton.interactable = !MoveManager.Instance.OnChair;
			}
		}

		/// <summary>
		/// Toggles the purchase-history panel based on whether it is active. Opening it also closes
		/// the emote panel, so after this call at most one of the two panels is open.
		/// </summary>
		public void OnSelectPurchaseHistory() {
			if (!MainMenu.Instance.purchaseHistory.isActiveAndEnabled) {
				SwitchButtonEnabled(FooterType.PurchaseHistory, true);
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.purchaseHistory.Open();

				//表情を閉じる
				if (MainMenu.Instance.Emote.isActiveAndEnabled) {
					SwitchButtonEnabled(FooterType.Emote, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.Emote.Close();
				}
			}
			else {
				SwitchButtonEnabled(FooterType.PurchaseHistory, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.purchaseHistory.Close();
			}
		}

		private void OnSelectCommunity() {
			MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.SideTabMenu, PileUpArea.UserListMode.Normal);
		}
		/// <summary>
		/// Toggles the left pile-up area, opening it on the chat log. It plays no sound.
		/// </summary>
		private void OnSelectLog() {
			if (!MainMenu.Instance.PileUp.IsLeftUiActive) {
				MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
			}
			else {
				MainMenu.Instance.PileUp.ClosePileUpLeft();
			}
		}
		/// <summary>
		/// Same toggle as OnSelectLog, with OK and cancel sounds. It does nothing while PileUp is
		/// missing.
		/// </summary>
		private void OnSelectChatLog() {
			if (MainMenu.Instance.PileUp == null) {
				return;
			}

			if (!MainMenu.Instance.PileUp.IsLeftUiActive) {
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
			}
			else {
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.PileUp.ClosePileUpLeft();
			}
		}
		/// <summary>
		/// Opens the area-member popup without calling Initialize on it, whereas the name-card and
		/// private-chat handlers set its mode.
		/// </summary>
		private void OnSelectUserList() {

			//ダブルタップによる不具合防止
			if (MainMenu.Instance.PileUp == null) {
				return;
			}

			PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false);
		}
		/// <summary>
		/// Guests in Life who lack full abilities get the ticket prompt instead of the text input.
		/// </summary>
		public void OnSelectTextChatInput() {
			if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility && AppConfig.projectId == AppConfig.ProjectId.Life) {
				TitleUi.NeedTicket(null);
			}
			else {
				nodeTextChat.OnClickNode();
			}
		}
		public void ChangeTextChatType() {
			nodeTextChat.ChangeInputType();
		}
		/// <summary>
		/// These two forward to nodeTextChat and do nothing when the reference is null.
		/// </summary>
		public void OpenTextChatInput(ClientReceiver.ChannelType _typ, ulong? _id = null) {
			nodeTextChat?.OpenTextChatInput(_typ, _id);
		}
		public void CloseTextChatInput() {
			nodeTextChat?.CloseTextChatInput();
		}

		/// <summary>
		/// With emotes disabled in config, only an OK popup with localized texts appears. Otherwise
		/// the emote panel toggles, and opening it closes purchase history, mirroring
		/// OnSelectPurchaseHistory.
		/// </summary>
		public void OnSelectEmote() {
			if (!AppConfig.Instance.EmoteEnabled) {
				PopupCommonOk popupCommonOk = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true);
				popupCommonOk.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_hudbottom_1_1"));
			}
			else {
				if (!MainMenu.Instance.Emote.isActiveAndEnabled) {
					SwitchButtonEnabled(FooterType.Emote, true);
					IWAudioManager.Instance.PlaySound("se_common_ok");
					MainMenu.Instance.Emote.Open();

					//会計表示を閉じる
					if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled) {
						SwitchButtonEnabled(FooterType.PurchaseHistory, false);
						IWAudioManager.Instance.PlaySound("se_common_cancel");
						MainMenu.Instance.purchaseHistory.Close();
					}
				}
				else {
					SwitchButtonEnabled(FooterType.Emote, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.Emote.Close();
				}
			}
		}

		//カメラUIのオンオフ
		private void OnSelectCamera() {
			if (!MainMenu.Instance.Camera.isActiveAndEnabled) {
				IWAudioManager.Instance.PlaySound("se_common_ok");
				MainMenu.Instance.Camera.Open();
			}
			else {
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Camera.Close();
			}
		}

		private void OnSelectHost() {
		}

		/// <summary>
		/// In Life, cloud gaming is refused through TitleUi.Disabled. Otherwise the camera mode
		/// manager receives the project's OnExitCameraMode callback, open emote and purchase panels
		/// are closed, and the camera UI is brought up either as a 2D overlay or as a panel in
		/// front of the head, depending on the device.
		/// </summary>
		private void OnSelectCameraPhotoMode() {
			//クラウドゲーミングならカメラモードに入らない
			if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life) {
				TitleUi.Disabled();
				return;
			}
			//プロジェクトごとに切り替える
			if (AppConfig.projectId == AppConfig.ProjectId.Delta ||
				AppConfig.projectId == AppConfig.ProjectId.Life ||
				AppConfig.projectId == AppConfig.ProjectId.Chemistry) {
				CameraModeManager.getInstance?.ExitCameraMode(SingletonMonoBehaviour<CameraUIManager>.Instance.OnExitCameraMode);
			}
			else if (AppConfig.projectId == AppConfig.ProjectId.Pike) {
				CameraModeManager.getInstance?.ExitCameraMode(SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.OnExitCameraMode);
				//会計履歴の表示を閉じる
				if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled) {
					SwitchButtonEnabled(FooterType.PurchaseHistory, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.purchaseHistory.Close();
				}
			}

			// The Unity object is checked first, so a missing emote panel is skipped.
			if (MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled) {
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}

			// This branch casts the move controller to MoveControllerNonVR and returns after
			// showing the 2D camera UI, so the in-front panel code below runs only on the other
			// devices. On Smartphone the controller must be a MoveControllerSmartphone, because
			// the cast result is used unchecked.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.VRHMD
			   && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D) {
				MoveControllerNonVR _nonVR = SingletonMonoBehaviour<Delta.Device.MoveController>.Instance as MoveControllerNonVR;
				// Left-hand gimmick selection is switched off while the camera UI is up.
				SingletonMonoBehaviour<DeviceTypeManager>.Instance.GetHand(HandControllerBase.HandType.L).isEnableSelectGimmik = false;
				if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone) {
					(_nonVR as MoveControllerSmartphone).HideOtherJoyStickUI();
				}

				//NonVRならUIを表示する
				switch (AppConfig.projectId) {
					case AppConfig.ProjectId.Delta:
					case AppConfig.ProjectId.Life:
					case AppConfig.ProjectId.Chemistry:
						//ワールド側の判読できない絵等がある為、FadeIn/Outはさせない
						_nonVR?.ChangeCameraMode(CameraMode.Photo);
						SingletonMonoBehaviour<CameraUIManager>.Instance.ShowCurrentCameraUI();
						MainMenu.Instance.HideBottomUIs();
						MainMenu.Instance.HideTopUIs();
						break;
					case AppConfig.ProjectId.Pike:
						_nonVR?.ChangeCameraMode(CameraMode.CaldatraPhoto);
						SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.ShowCurrentCameraUI();
						MainMenu.Instance.HideBottomUIs();
						MainMenu.Instance.HideTopUIs();
						break;
				}
				return;
			}

			BaseCameraController _vr = SingletonMonoBehaviour<MoveController>.Instance;

			//VRなら前方の板を表示する
			switch (AppConfig.projectId) {
				case AppConfig.ProjectId.Delta:
				case AppConfig.ProjectId.Life:
				case AppConfig.ProjectId.Chemistry:
					SingletonMonoBehaviour<CameraUIManager>.Instance.ShowCurrentCameraUI();
					// VRUIMoveFront is called only when the manager has no HeadFrontMove yet. Pike
					// instead adds HeadFrontMove itself and positions it.
					if (!SingletonMonoBehaviour<CameraUIManager>.Instance.gameObject.GetComponent<HeadFrontMove>()) {
						//ゲーム側でHeadFrontが立ち上がった瞬間に吹っ飛ばない対策として
						//世界の中心から板を出す
						SingletonMonoBehaviour<CameraUIManager>.Instance.VRUIMoveFront();
					}
					break;
				case AppConfig.ProjectId.Pike:
					SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.ShowCurrentCameraUI();
					if (!SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.gameObject.GetComponent<HeadFrontMove>()) {
						SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.gameObject.AddComponent<HeadFrontMove>();
					}
					
					// The component is read again so that both a newly added and an existing one
					// are covered. SetMoveFront receives the head transform, 1, and the head's
					// current height.
					HeadFrontMove _headFrontMove = SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.gameObject.GetComponent<HeadFrontMove>();
					if (_headFrontMove) {
						_headFrontMove.SetMoveFront(MoveManager.Instance.HeadObj, 1, MoveManager.Instance.HeadObj.position.y);
					}
					break;
			}
		}

		/// <summary>
		/// Only Smartphone can enter Hacosco mode. Other devices ignore the button.
		/// </summary>
		private void OnSelectCameraHacoscoMode() {
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device != DeviceTypeManager.Device.Smartphone) return;

			StartCoroutine(ToHacoscoMode());
		}

		/// <summary>
		/// Smartphone camera control, input, objects, both GraphicRaycasters and post-processing
		/// are switched off before the Cardboard device is loaded. The controller must be a
		/// MoveControllerSmartphone with a CameraUI child. Unity loads a device requested through
		/// LoadDeviceByName at the start of the next frame, so XRSettings.enabled is set only after
		/// yielding one frame.
		/// </summary>
		private System.Collections.IEnumerator ToHacoscoMode() {
			MoveControllerSmartphone _smp = SingletonMonoBehaviour<MoveController>.Instance as MoveControllerSmartphone;

			_smp.SetActiveCameraControllWithCinemachine(false);
			_smp.EnableControl = false;
			_smp.SetActiveObject(false);
			MainMenu.Instance.GetComponent<GraphicRaycaster>().enabled = false;
			_smp.gameObject.transform.Find("CameraUI").GetComponent<GraphicRaycaster>().enabled = false;

			IW_BridgeGimmick.PostProcessEnable(false);
			XRSettings.LoadDeviceByName(CARDBOARD);
			yield return null;
			XRSettings.enabled = true;
		}

		private System.Collections.IEnumerator WaitScreenshot(string imageName) {
			string imagePath = ShareHandler.GetScreenshotsPath(imageName);
			while (!System.IO.File.Exists(imagePath)) {
				yield return null;
			}
			ShareHandler.Share("シェアテスト画像付 #testFro", "https://web.dev.example/", ShareHandler.GetScreenshotsPath(imageName));
		}

		public void ShowCameraButton() {
			cameraButtom?.SetActive(true);
		}

		public void HideCameraButton() {
			cameraButtom?.SetActive(false);
		}

		public void SetTextChatContinuousRate(float time = 3.0f, int count = 5) {
			nodeTextChat.TextChatInput.SetTextChatContinuousRate(time, count);
		}
		/// <summary>
		/// SetButtonEnabled and SwitchButtonEnabled skip empty slots and forward to the callbacker
		/// methods of the same names. The handlers here use SwitchButtonEnabled to show whether a
		/// panel is open.
		/// </summary>
		public void SetButtonEnabled(FooterType type, bool enabled) {
			if (uis[(int)type] != null) {
				uis[(int)type].SetButtonEnabled(enabled);
			}
		}

		public void SwitchButtonEnabled(FooterType type, bool enabled) {
			if (uis[(int)type] != null) {
				uis[(int)type].SwitchButtonEnabled(enabled);
			}
		}

		/// <summary>
		/// The Button is looked up on the slot's own GameObject, so the slot is switched active or
		/// inactive only when it carries a Button component.
		/// </summary>
		public void SwitchButtonActive(FooterType type, bool enabled) {
			if (uis[(int)type] != null) {
				Button _button = uis[(int)type].gameObject.GetComponent<Button>();
				if (_button != null) {
					_button.gameObject.SetActive(enabled);
				}
			}
		}

		/// <summary>
		/// Returns the bar to its idle state. It closes the pile-up, text input, emote and purchase
		/// panels and clears the TextChat and Log highlights.
		/// </summary>
		public void BottomReset() {
			if (MainMenu.Instance.PileUp) {
				MainMenu.Instance.PileUp.Close();
			}

			CloseTextChatInput();
			SwitchButtonEnabled(FooterType.TextChat, false);
			SwitchButtonEnabled(FooterType.Log,false);
			if (MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled) {
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}
			if (MainMenu.Instance.purchaseHistory) {
				// The current purchase selections are copied to the Keep fields before the panel
				// is closed and NoneItemSet is called.
				MainMenu.Instance.purchaseHistory.selectItemKeep = MainMenu.Instance.purchaseHistory.selectItem;
				MainMenu.Instance.purchaseHistory.isAdultSelectItemKeep = MainMenu.Instance.purchaseHistory.isAdultSelectItem;
				if (MainMenu.Instance.purchaseHistory.isActiveAndEnabled) {
					SwitchButtonEnabled(FooterType.PurchaseHistory, false);
					IWAudioManager.Instance.PlaySound("se_common_cancel");
					MainMenu.Instance.purchaseHistory.Close();
				}
				MainMenu.Instance.purchaseHistory.NoneItemSet();
			}	
			// The GimmickEdit slot must be assigned. When it is shown, edit mode and its mark are
			// switched off, and the animator is rebound with its normal trigger set to Normal,
			// which drops any highlighted animation state.
			if (uis[(int)FooterType.GimmickEdit].gameObject.activeSelf) {
				SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = false;
				SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
				uis[(int)FooterType.GimmickEdit].GetComponent<Button>().animationTriggers.normalTrigger = "Normal";
				uis[(int)FooterType.GimmickEdit].GetComponent<Animator>().Rebind();
			}
		}
		/// <summary>
		/// communicator.enabled doubles as the toggle state. Enabling it sends Talk and highlights
		/// the button; disabling it sends None and clears the highlight.
		/// </summary>
		private void OnSelectHeart() {
			Communicator communicator = SingletonMonoBehaviour<UserInfoManager>.Instance.communicator;
			if (!communicator.enabled) {
				communicator.enabled = true;
				communicator.heartId = Communicator.HeartId.Talk;
				communicator.SendCommunicationHeart();
				SwitchButtonEnabled(FooterType.Heart, true);
			}
			else {
				communicator.enabled = false;
				communicator.heartId = Communicator.HeartId.None;
				communicator.SendCommunicationHeart();
				SwitchButtonEnabled(FooterType.Heart, false);
			}
		}
		/// <summary>
		/// In Life, cloud gaming is refused through TitleUi.Disabled. Otherwise the member popup
		/// opens in name-card request mode.
		/// </summary>
		private void OnSelectNameCard() {
			//クラウドゲーミングなら名刺交換を開かない
			if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life) {
				TitleUi.Disabled();
				return;
			}
			((PopupAreaMember)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false)).Initialize(ProfilePopup.Mode.RequestNameCard);
		}

		/// <summary>
		/// Same as OnSelectNameCard, but the popup opens in private voice chat request mode.
		/// </summary>
		private void OnSelectPrivateChat() {
			//クラウドゲーミングならプライベートチャットを開かない
			if (AppConfig.IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life) {
				TitleUi.Disabled();
				return;
			}
			((PopupAreaMember)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/AreaMember", false)).Initialize(ProfilePopup.Mode.RequestPrivateVoiceChat);
		}

		// デバッグ用にジャンプボタン追加
		public void OnSelectJump() {
			MoveManager.Instance.Jump();
		}
		
		// お辞儀表情
		public void OnSelectEmoteBow() {
			EmoteData emoteData = MainMenu.Instance.Emote.GetEmoteData("emote_09");
			if (emoteData != null) {
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emoteData.ID, 2.0f);
			}
		}
		// 挙手表情
		public void EmoteRisingHands() {
			EmoteData emoteData = MainMenu.Instance.Emote.GetEmoteData("emote_07");
			if (emoteData != null) {
				// The emote name is passed to RaisedHandCheck before the emote plays.
				SingletonMonoBehaviour<Avatar.Animation.AnimationEventManager>.Instance.RaisedHandCheck(emoteData.Name);
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emoteData.ID, 2.0f);
			}
		}
		// 拍手表情
		public void EmoteClaps() {
			EmoteData emoteData = MainMenu.Instance.Emote.GetEmoteData("emote_06");
			if (emoteData != null) {
				SingletonMonoBehaviour<UserInfoManager>.Instance.AvatarInfo.AvatarParameter.EmoteManager.PlayEmote(emoteData.ID, 2.0f);
			}
		}

		/// <summary>
		/// ShareContentManager.isGimmickEditMode is the toggle state, and the edit mark and edit
		/// menu are set to match it. Purchase history (Pike only) and the emote panel are closed
		/// first.
		/// </summary>
		public void OnGimmickEdit() {
			if (AppConfig.projectId == AppConfig.ProjectId.Pike && MainMenu.Instance.purchaseHistory.isActiveAndEnabled) {
				SwitchButtonEnabled(FooterType.PurchaseHistory, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.purchaseHistory.Close();
			}
			//表情を閉じる
			if (MainMenu.Instance.Emote && MainMenu.Instance.Emote.isActiveAndEnabled) {
				SwitchButtonEnabled(FooterType.Emote, false);
				IWAudioManager.Instance.PlaySound("se_common_cancel");
				MainMenu.Instance.Emote.Close();
			}
			//ギミック編集のON/OFF
			if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode) {
				//マーク非表示
				SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = false;
				SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(false);
				SingletonMonoBehaviour<Delta.EditMode.EditModeManager>.Instance.SetEditMenu(false);
			}
			else {
				SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode = true;
				SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.gimmickEditMark_.SetDispGimmickEditMark(true);
				SingletonMonoBehaviour<Delta.EditMode.EditModeManager>.Instance.SetEditMenu(true);
			}
		}
		private void OnSendLeave() {
			SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.SendLeave();
		}
		/// <summary>
		/// Flips the shortcut frame between Open and Close.
		/// </summary>
		private void OnClickShortCutTag() {
			if (shortCutInfo.state == ShortCutInfo.State.Close) {
				SetShortCutState(ShortCutInfo.State.Open);
			}
			else if (shortCutInfo.state == ShortCutInfo.State.Open) {
				SetShortCutState(ShortCutInfo.State.Close);
			}
		}
		/// <summary>
		/// Close sets the frame's local y to minus frameHeight and Open sets it to 0, keeping x and
		/// z. For example, with a frameHeight of 80 a closed frame sits at y -80. The open and
		/// close images swap so that exactly one of them shows.
		/// </summary>
		private void SetShortCutState(ShortCutInfo.State state) {
			shortCutInfo.state = state;

			Vector3 localPosition = shortCutInfo.parentFrame.localPosition;
			if (state == ShortCutInfo.State.Close) {
				shortCutInfo.parentFrame.localPosition = new Vector3(localPosition.x,-shortCutInfo.frameHeight,localPosition.z);
				shortCutInfo.open.gameObject.SetActive(false);
				shortCutInfo.close.gameObject.SetActive(true);
			}
			else if (state == ShortCutInfo.State.Open) {
				shortCutInfo.parentFrame.localPosition = new Vector3(localPosition.x,0,localPosition.z);
				shortCutInfo.open.gameObject.SetActive(true);
				shortCutInfo.close.gameObject.SetActive(false);
			}
		}

		public ShortCutInfo.State GetShortCutState() {
			return shortCutInfo.state;
		}

		/// <summary>
		/// The GimmickEdit slot is used unchecked here.
		/// </summary>
		public void SetDispGimmickEdit(bool disp) {
			uis[(int)FooterType.GimmickEdit].gameObject.SetActive(disp);
		}

		/// <summary>
		/// Returns at once if no CameraModeManager exists. When the saved type is Fps,
		/// _isThirdPersonView is true, the view switches to Tps and the button highlight is
		/// cleared. From Tps it switches to Fps and sets the highlight, so the highlight stays on
		/// exactly while first person is active, as Once sets it.
		/// </summary>
		public void OnSelectViewPoint() {
			if (CameraModeManager.HasInstance == false) {
				return;
			}

			//今と反対の視点位置にする
			bool _isThirdPersonView = AppConfig.Instance.camViewType == (int)CameraViewType.Fps;
			var _viewType = _isThirdPersonView ? CameraViewType.Tps : CameraViewType.Fps;
			//カメラの切り替えと設定保存
			ChangeViewPoint(_viewType);
			//見た目の変化
			SwitchButtonEnabled(FooterType.ViewPoint, !_isThirdPersonView);

			//三人称時、NamePlate表示
			if (_isThirdPersonView) {
				// The name plate is switched on only when moving into Tps and the player setting
				// allows it.
				if (AppConfig.Instance.showPlayerNamePlate) {
					//一人称から三人称にしたタイミング
					NetworkPlayerManager.Instance.SelfAvatar.SetNamePlateActive(true, true);
				}
			}
		}

		/// <summary>
		/// Applies the view to the camera first, then saves it to AppConfig. OnSelectViewPoint
		/// reads this saved value on the next press to pick the opposite view.
		/// </summary>
		private void ChangeViewPoint(CameraViewType camViewType) {
			CameraModeManager.Instance.ChangeCameraViewType(camViewType);
			AppConfig.Instance.SetCameraViewType((int)camViewType);
		}
	}
}
