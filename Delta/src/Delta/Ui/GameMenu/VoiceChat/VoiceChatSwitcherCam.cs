/*
 * Runs the voice-chat webcam button, with mute_ meaning the local camera is not sending. On a
 * first join, WorldJoinSetUp reads mute_ from the chat webcam state; on a reconnect it keeps the
 * existing value. A click while muted opens a camera-selection popup. Its OK callback flips mute_,
 * sends the icon, flip and resolution RPCs, then starts the chat sender. A click while sending
 * raises the camera icon, flips mute_ and finishes the sender. Life-project guests without full
 * abilities get the ticket prompt instead and no state changes.
 */
using Delta.Avatar;
using Delta.CloudGaming;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.Title;
using ImageDistribution;
using mmvv;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu.VoiceChat
{
	public class VoiceChatSwitcherCam : VoiceChatSwitcherBase
	{
		bool mute_ = false;
		public bool mute { get { return mute_; } }

		public override void Initialize()
		{
			base.Initialize();
		}
		public override void WorldJoinSetUp(bool reconnect = false)
		{
			base.WorldJoinSetUp(reconnect);
			if (reconnect)
			{
				return;
			}

			// mute_ is the inverse of the chat webcam being enabled, so a camera that is off shows
			// as muted.
			mute_ = !SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsChatWebCamEnabled();
			
			SwitchButtonMute(mute_);
			SetButtonDisable(false);
		}

		void Awake()
        {

		}

        void Start()
        {

        }
		public override void Update()
		{
			
		}

		public override void OnClickButton()
		{
			if (AppConfig.IsJoinGuest && !AppConfig.IsUseAllAbility)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Life)
				{
					Delta.Ui.Title.TitleUi.NeedTicket();
					return;

				}
			}

			if (mute_)
			{
				// If the share-webcam sender already holds the camera, only a notice appears and
				// mute_ stays true.
				if (SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.IsShareWebCamSenderEnabled())
				{
					PopupCommonOk mPopupCommon = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false);
					var text1 = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
					mPopupCommon.Initialize(text1, "他でカメラが使用されているので起動できません。");
					return;
				}
				
			
				SetupShareCameraPopup popup = (SetupShareCameraPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/Popup/SetupShareCameraPopup");
				
				popup.Initialize(
					SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraObject,
					SetupShareCameraPopup.Mode.Chat);

				// This runs later, on OK. mute_ flips from true to false only when a camera was
				// chosen, so a null result leaves the button muted.
				popup.okCallback = (selectedWebCameraInfo) =>
				{
					if (selectedWebCameraInfo != null)
					{
						SetCamMuteToggle(selectedWebCameraInfo);
						SwitchButtonMute(mute_);
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamIcon(false);
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamFlip(false,selectedWebCameraInfo.flip);
						SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamResolution(selectedWebCameraInfo.textureWidth,selectedWebCameraInfo.textureHeight);
						SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.SetupWebCameraForChatSender(SingletonMonoBehaviour<VoiceChatInfoManager>.Instance.webCameraObject.transform,selectedWebCameraInfo);
					}
				};
			}
			else
			{
				// Stopping the camera: the icon RPC goes out first, then mute_ flips from false to
				// true and the sender is finished.
				SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_CamIcon(true);
				SetCamMuteToggle(null);
				SwitchButtonMute(mute_);
				SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance.FinishWebCameraForChatSender();
			}
		}


		/// <summary>
		/// Sets the state only; callers refresh the button with SwitchButtonMute afterwards.
		/// </summary>
		public void SetCamMute(bool flag)
		{
			mute_ = flag;
		}

		
		public void SetCamMuteToggle(ImageDistribution.WebCameraController.SelectedWebCameraInfo selectedWebCameraInfo)
		{
			SetCamMute(!mute_);
		}
		
	}

}
