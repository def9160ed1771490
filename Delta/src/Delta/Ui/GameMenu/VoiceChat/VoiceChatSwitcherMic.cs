/*
 * Controls the local microphone mute button. Initialize applies the flag from GetMuteFlag through
 * SetMicMute. SetMicMute is the single path that changes the mute state. It updates the voice
 * service, the saved setting, the standard mic icon and the self avatar, and warns when unmuting
 * with no input devices. Each frame, Update enables or disables the button from mic holding and
 * speaker-area info. In cloud gaming, the CheckMicInput coroutine reports mic on or off. After
 * unmuting it checks that any audio energy arrived.
 */
using System;
using System.Collections;
using Delta.Avatar;
using Delta.CloudGaming;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.Title;
using mmvv;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
	public class VoiceChatSwitcherMic : VoiceChatSwitcherBase
	{
		public override void Initialize()
		{
			base.Initialize();
			SetMicMute(GetMuteFlag());
		}
		public override void WorldJoinSetUp(bool reconnect = false)
		{
			base.WorldJoinSetUp(reconnect);
			if (reconnect)
			{
				return;
			}
		
			// The button mirrors the service's current mute state rather than a local field.
			SwitchButtonMute(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
			SetButtonDisable(false);

			// StartCoroutine needs an active object, so the check is skipped when the button is
			// hidden.
			if (gameObject.activeSelf)
			{
				StartCoroutine(CheckMicInput());
			}
		}

		void Awake()
        {
        }

        void Start()
        {
       
        }

		public override void Update()
		{
			if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance)
			{
				if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
				{
					if (mmvv.MMVVEngineManager.Instance.loginState == mmvv.MMVVEngineManager.LoginState.LoggedIn)
					{
						bool isLoudspeaker = SingletonMonoBehaviour<LoudSpeakerVoiceChatManager>.Instance.IsEnabledLoudspeakerArea;
						// Holding a mic always enables the button. Otherwise it is disabled
						// exactly while the InNotSpeakerArea info is present.
						if (SingletonMonoBehaviour<MMVVServiceManager>.Instance.HasMic(character_uuid, !isLoudspeaker))
						{
							if (buttonOn2Off_disable.activeSelf)
							{
								SetButtonDisable(false);
							}
						}
						else
						{
							bool W_or_L = SingletonMonoBehaviour<PrivateInfomationManager>.Instance.HasInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);
							if (buttonOn2Off_disable.activeSelf != W_or_L)
							{
								SetButtonDisable( W_or_L);
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// ボタン操作
		/// </summary>
		public override void OnClickButton()
		{


			// Life-project guests without full abilities get the ticket prompt and the mute state
			// is left untouched.
			if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Life)
				{
					TitleUi.NeedTicket();
					return;
	
				}
			}
			
			SetMicMuteToggle();
			// The button refresh reads the service after the toggle, so it shows the new state.
			SwitchButtonMute(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
		}






		public void SetMicMute(bool flag)
		{
			SingletonMonoBehaviour<MMVVServiceManager>.Instance.SetMicIsMute(flag);
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.SaveMicSetting(flag);
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SetStandardMicIcon(flag);
			SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar?.SetVoiceChatInfoMicMuted(flag);
			
			// Only unmuting checks devices. A null device list means no popup, while an empty list
			// opens the warning.
			if (!flag)
			{
				var micPermission = SingletonMonoBehaviour<SoundDeviceChangeManager>.Instance?.getMicDevices;
				if (micPermission != null && micPermission.Count <= 0)
				{
					PopupCommonOk mPopupCommon = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
					var text1 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_micuimanager_4_1");
					var text2 = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_micuimanager_4_2");
					mPopupCommon.Initialize(text1, text2);
				}
			}
		}

		public void SetMicMuteToggle()
		{
			// Starts a voice login for this character and room when inside a room but not logged
			// in, before toggling.
			if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
			{
				if (MMVVEngineManager.Instance.loginState == MMVVEngineManager.LoginState.NotLoggedIn)
				{
					// login
					SingletonMonoBehaviour<MMVVServiceManager>.Instance.Login(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid, SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomUuid);
				}
			}
			
			// Without micPermission the click changes nothing.
			if (micPermission)
			{
				SetMicMute(!SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute());
				StartCoroutine(CheckMicInput());
			}
		}
		private IEnumerator CheckMicInput(){
			// Outside cloud gaming the coroutine ends at once without doing anything.
			if(AppConfig.IsCloudGaming){
				if(SingletonMonoBehaviour<MMVVServiceManager>.Instance.GetMicIsMute()){
					SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("MicOnOff","Off");
				}else{
					SingletonMonoBehaviour<TencentCloudGamingUDPController>.Instance.CustomDataChanelSendMessage("MicOnOff","On");
					// A one-second wait lets audio arrive. A raw energy of exactly 0 after
					// unmuting then shows a toast about the mic and browser permission settings.
					yield return new WaitForSeconds(1);
					Debug.Log($"[VoiceChatMicController.CheckMicInput] energy : {SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergySelfRaw()}");
					if(SingletonMonoBehaviour<MMVVServiceManager>.Instance.AudioEnergySelfRaw()==0){
						SingletonMonoBehaviour<CallIntercomManager>.Instance.ShowToastMessage("音声入力ができません。\nマイク設定とブラウザの権限設定を一度ご確認ください。");			
					}
				}
			}
		}
	}
}
