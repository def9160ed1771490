/*
 * Runs the title screen. Initialize picks the visible project background, safe area and buttons
 * from the device type, flow type, project id and connection target, fills the version and toggle
 * labels, and then calls CheckDirectLinkLaunch. That deep-link and terms-of-service path ends in
 * AgreeToS, which swaps the terms button for the start button and, after a link click, starts
 * login one frame later. Button handlers confirm through popups before clearing caches or device
 * credentials, flip persisted settings and refresh their labels, poll the version API for
 * maintenance, and run a network test. Static flags, all starting true, are edited only through an
 * on-screen debug panel that Update shows or hides.
 */
using Delta.Avatar;
using Delta.Avatar.Benchmark;
using Delta.Avatar.Default;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.Common.NetworkTest;
using Delta.Ui.GameMenu;
using Delta.VtClient.Gimmick;
using IwSdk.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VRoidSDK;

namespace Delta.Ui.Title
{
	public class TitleUi : MenuSingleton<TitleUi>
	{
		/// <summary>
		/// Number of seconds the maintenance update button stays non-interactable after each
		/// MaintenanceCheck request, so that button can send at most one request per 30 seconds.
		/// </summary>
		public static readonly float IntervalTimeSec = 30f;

		/// <summary>
		/// Indexed by (int)AppConfig.projectId without a bounds check. Initialize turns off every
		/// entry and then turns on the current project's entry, so the array needs an element at
		/// that index.
		/// </summary>
		[SerializeField]
		[EnumNamedArray(typeof(AppConfig.ProjectId))]
		private GameObject[] projectBackgrounds;

		[SerializeField]
		[EnumNamedArray(typeof(AppConfig.ProjectId))]
		private GameObject[] projectSafeAreas;

		/// <summary>
		/// Unlike the background and safe-area arrays, this one is null- and length-checked before
		/// use, so a short array just leaves the version label unset.
		/// </summary>
		[SerializeField]
		[EnumNamedArray(typeof(AppConfig.ProjectId))]
		private Text[] projectVersions;

		[SerializeField]
		public GameObject startLoginButton;

		[SerializeField]
		public GameObject signinButton;

		[SerializeField]
		private GameObject inheritDataButton;

		[SerializeField]
		private GameObject checkTermsOfServiceButton;

		[SerializeField]
		private GameObject cacheClearButton;

		[SerializeField]
		private GameObject deviceInfoClearButton;

		[SerializeField]
		private GameObject logoutVRoidHubButton;

		[SerializeField]
		private GameObject dataDownloadButton;

		[SerializeField]
		private Text dataDownloadText;

		[SerializeField]
		private GameObject loginModeButton;

		[SerializeField]
		private Text loginModeText;

		[SerializeField]
		private GameObject needAssetBundleButton;

		[SerializeField]
		private Text needAssetBundleText;

		[SerializeField]
		private GameObject debugVoiceChatParamButton;

		[SerializeField]
		private GameObject debugModeButton;

		[SerializeField]
		private Text debugModeText;

		[SerializeField]
		private GameObject languageSettingButton;

		[SerializeField]
		private Text languageSettingText;

		[SerializeField]
		private GameObject networktestButton;

		[SerializeField]
		private GameObject maintenanceMain;

		[SerializeField]
		private Text maintenanceTitleText;

		[SerializeField]
		private Text maintenanceBodyText;

		[SerializeField]
		private Button maintenanceUpdateButton;

		/// <summary>
		/// Set in Initialize and read by MaintenanceCheck to ask for an app update, so Initialize
		/// must run before UpdateMaintenance.
		/// </summary>
		private TitleScene titleScene_;

		/// <summary>
		/// Filled from the 2D label enum names when the device is a PC or later in the enum and not
		/// in 3D UI mode. LanguageSelect also reapplies these after a language change, but never
		/// the 3D set.
		/// </summary>
		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D))]
		private Text[] localizeTexts2d;

		[SerializeField]
		[EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_TITLE3D))]
		private Text[] localizeTexts3d;

		/// <summary>
		/// Flipped by Update with the key combination and read by OnGUI to decide whether the debug
		/// toggle panel is drawn.
		/// </summary>
		private bool debugTestFlag;

		/// <summary>
		/// These static flags all start true and are written here only by the OnGUI toggles.
		/// Because they are static, their values outlive any single title screen instance.
		/// </summary>
		public static bool serverGetFlag = true;

		public static bool networkSpeedFlag = true;

		public static bool webServerFlag = true;

		public static bool apiServerFlag = true;

		public static bool appRTProxyFlag = true;

		public static bool voiceChatRTProxyFlag = true;

		public static bool appRTFlag = true;

		public static bool voiceChatRTFlag = true;

		public static bool videoServerFlag = true;

		public static bool inquiryConnectFlag = true;

		public void Initialize(TitleScene titleScene)
		{
			AppConfig.Instance.UpdateFrameRate(true);
			// A device value of Pc or later in the enum counts as desktop. Its 2D labels are
			// resolved under this transform, while the 3D labels are resolved from the parent
			// transform.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.Pc && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
			{
				Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
			}
			else
			{
				Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform.parent, localizeTexts3d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE3D)));
			}
			titleScene_ = titleScene;
			// Every background is turned off before the current project's is turned on, so only
			// one stays visible even if the scene left several active. The safe areas below follow
			// the same pattern.
			GameObject[] array = projectBackgrounds;
			foreach (GameObject gameObject in array)
			{
				gameObject.SetActive(value: false);
			}
			projectBackgrounds[(int)AppConfig.projectId].SetActive(value: true);
			array = projectSafeAreas;
			foreach (GameObject gameObject2 in array)
			{
				gameObject2.SetActive(value: false);
			}
			projectSafeAreas[(int)AppConfig.projectId].SetActive(value: true);
			// The (bool) casts use Unity's object truth test, so an unassigned or destroyed
			// reference skips the step instead of throwing.
			if ((bool)maintenanceMain)
			{
				maintenanceMain.SetActive(value: false);
			}
			if ((bool)cacheClearButton)
			{
				cacheClearButton.SetActive(value: true);
			}
			if ((bool)deviceInfoClearButton)
			{
				deviceInfoClearButton.SetActive(value: true);
			}
			if ((bool)logoutVRoidHubButton)
			{
				logoutVRoidHubButton.SetActive(AppConfig.VRoidEnabled);
			}
			// The download toggle is offered only when neither UseAssetBundle nor NeedAssetBundle
			// is set. The Basic flow below and UpdateNeedAssetBundleText can still hide it again.
			if ((bool)dataDownloadButton)
			{
				if (AppConfig.UseAssetBundle)
				{
					dataDownloadButton.SetActive(value: false);
				}
				else if (AppConfig.NeedAssetBundle)
				{
					dataDownloadButton.SetActive(value: false);
				}
				else
				{
					dataDownloadButton.SetActive(value: true);
				}
			}
			// Every device branch hides the inherit button. On PcVr the login mode button keeps
			// its scene state and the avatar position object is hidden. On other devices the login
			// mode button is shown. These two buttons are not null-checked.
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.Smartphone)
			{
				inheritDataButton.SetActive(value: false);
				loginModeButton.SetActive(value: true);
			}
			else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device == DeviceTypeManager.Device.PcVr)
			{
				inheritDataButton.SetActive(value: false);
				SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosObject?.SetActive(value: false);
			}
			else
			{
				inheritDataButton.SetActive(value: false);
				loginModeButton.SetActive(value: true);
			}
			if ((bool)signinButton)
			{
				signinButton.SetActive(value: false);
			}
			// Basic flow hides the debug, download and asset-bundle toggles and shows the
			// voice-chat debug and language buttons. Ticket flow hides all of these, forces debug
			// mode off, and overrides the device branch by hiding the login mode button. Any other
			// flow keeps the earlier state.
			if (AppConfig.flowType == AppConfig.FlowType.Basic)
			{
				if (debugModeButton != null)
				{
					debugModeButton.SetActive(value: false);
				}
				if ((bool)dataDownloadButton)
				{
					dataDownloadButton.SetActive(value: false);
				}
				if ((bool)needAssetBundleButton)
				{
					needAssetBundleButton.SetActive(value: false);
				}
				if (debugVoiceChatParamButton != null)
				{
					debugVoiceChatParamButton.SetActive(value: true);
				}
				if (languageSettingButton != null)
				{
					languageSettingButton.SetActive(value: true);
				}
			}
			else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				if (debugModeButton != null)
				{
					debugModeButton.SetActive(value: false);
				}
				if ((bool)needAssetBundleButton)
				{
					needAssetBundleButton.SetActive(value: false);
				}
				if (debugVoiceChatParamButton != null)
				{
					debugVoiceChatParamButton.SetActive(value: false);
				}
				if (languageSettingButton != null)
				{
					languageSettingButton.SetActive(value: false);
				}
				AppConfig.debugModeEnabled = false;
				inheritDataButton.SetActive(value: false);
				loginModeButton.SetActive(value: false);
			}
			// This runs after the flow branches, so UseAssetBundle hides the asset-bundle toggle
			// whatever the flow type is.
			if (AppConfig.UseAssetBundle && (bool)needAssetBundleButton)
			{
				needAssetBundleButton.SetActive(value: false);
			}
			// The network test is offered only for the Chemistry project on the Test01, ODev04 or
			// Release targets. Every other case hides it.
			if (networktestButton != null)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
				{
					if (WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Test01 || WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.ODev04 || WebRequestManager.URLtype == WebRequestManager.ConnectURLtype.Release)
					{
						networktestButton.SetActive(value: true);
					}
					else
					{
						networktestButton.SetActive(value: false);
					}
				}
				else
				{
					networktestButton.SetActive(value: false);
				}
			}
			// Example: for Chemistry with Application.version "1.2.3" the label reads "Version
			// 1.2.3 International". For other projects it reads "Version 1.2.3".
			if (projectVersions != null && (int)AppConfig.projectId < projectVersions.Length)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
				{
					projectVersions[(int)AppConfig.projectId].text = string.Format("Version {0} International", Application.version);
				}
				else
				{
					projectVersions[(int)AppConfig.projectId].text = string.Format("Version {0}", Application.version);
				}
			}
			// The label is chosen by whether the current language matches Japanese. The label
			// reference is not null-checked.
			languageSettingText.text = (Singleton<ApplicationLanguage>.Instance.CurrentLanguageComparisonWith(SystemLanguage.Japanese) ? "言語設定" : "Language Setting");
			UpdateLoginModeText();
			UpdateDataDownloadText();
			UpdateNeedAssetBundleText();
			UpdateDebugModeText();
			// The labels are refreshed before the deep-link check, because that check may open
			// popups or auto-start login right away.
			CheckDirectLinkLaunch();
			SingletonMonoBehaviour<BenchmarkAvatar>.Instance.StartBenchmark();
			// Clears fade-in listeners registered before this screen so they do not fire again
			// when the next fade-in finishes.
			SingletonMonoBehaviour<LoadManager>.Instance.fadeinFinishedEvent.RemoveAllListeners();
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.isLoginFailed)
			{
				// The failure flag is reset before the popup opens, so one failed login produces
				// only one account login popup.
				SingletonMonoBehaviour<UserInfoManager>.Instance.isLoginFailed = false;
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup");
			}
		}

		/// <summary>
		/// Waits one frame, then runs the terms check unless the app was launched with an event
		/// code.
		/// </summary>
		private IEnumerator InitTeamsOfService()
		{
			yield return null;
			if (!UniversalDeepLinkManager.IsLaunchWithEventCode)
			{
				OpenCheckTermsOfService();
			}
		}

		/// <summary>
		/// Chooses how the terms step starts. Cloud gaming and launches without link event data go
		/// to the terms check. A non-default start with link data agrees directly, after a delay,
		/// or after a caution popup. A guest link without guest join instead shows a
		/// disabled-feature popup.
		/// </summary>
		public void CheckDirectLinkLaunch()
		{
			// Consumes the redirect permission, so it holds for at most one call of this method.
			if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow)
			{
				SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.isReDirectLinkAllow = false;
			}
			// Cloud gaming skips every deep-link rule below and goes straight to the terms check.
			if (AppConfig.IsCloudGaming)
			{
				OpenCheckTermsOfService();
				return;
			}
			if (SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance.GetDirectLinkAllowEventData == null)
			{
				// When the app was launched with an event code but no event data exists, neither
				// button is changed here.
				if (!UniversalDeepLinkManager.IsLaunchWithEventCode)
				{
					OpenCheckTermsOfService();
				}
				return;
			}
			if (!UniversalDeepLinkManager.IsDefaultStart)
			{
				if (AppConfig.IsJoinGuest)
				{
					if (!UniversalDeepLinkManager.IsGuestDirectLink)
					{
						// Invoke finds the method by name, so this string must keep matching
						// AgreeToS. The call runs 0.3 seconds later.
						Invoke("AgreeToS", 0.3f);
						return;
					}
					// A guest link with a saved account token is treated like a non-guest link and
					// agrees after the same delay.
					if (UniversalDeepLinkManager.IsGuestDirectLink && !string.IsNullOrEmpty(SaveDataManager.GetString_Environment("AccountToken")))
					{
						Invoke("AgreeToS", 0.3f);
						return;
					}
					// Life builds the caution text from five lines when IsUseAllAbility is false
					// and adds one more when IsProfileExchange is true. Each line starts with a
					// newline. Example: IsUseAllAbility true and IsProfileExchange false leave the
					// text empty, so AgreeToS runs at once with no popup.
					if (AppConfig.projectId == AppConfig.ProjectId.Life)
					{
						string text = "";
						if (!AppConfig.IsUseAllAbility)
						{
							text = text + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c1") + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c2") + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c3") + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c4") + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c5");
						}
						if (AppConfig.IsProfileExchange)
						{
							text = text + "\n" + Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_c6");
						}
						if (!string.IsNullOrEmpty(text))
						{
							// The header line is put in front only when some caution exists. The
							// OK popup takes AgreeToS as its callback, so the start button appears
							// only after the user confirms.
							text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution") + "\n" + text;
							((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), text, AgreeToS, null, notBlock: true);
						}
						else
						{
							AgreeToS();
						}
					}
					else
					{
						AgreeToS();
					}
				}
				else if (!UniversalDeepLinkManager.IsGuestDirectLink)
				{
					// Without guest join, a non-guest link agrees after the same 0.3 second delay.
					// A guest link falls to the popup below, whose second button does nothing.
					Invoke("AgreeToS", 0.3f);
				}
				else
				{
					((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_disabled"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select1"), delegate
					{
						DeltaUtility.OpenUrl(AppConfig.TicketURL);
					}), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select2"), delegate
					{
					}));
					// Clearing LinkClicked and IsCloudGaming keeps a later terms check from
					// auto-agreeing through those branches, and keeps AgreeToS from auto-starting.
					// The start and terms buttons are left unchanged here.
					AppConfig.LinkClicked = false;
					AppConfig.IsCloudGaming = false;
				}
			}
			else
			{
				OpenCheckTermsOfService();
			}
		}

		/// <summary>
		/// Schedules AgreeToS 0.3 seconds ahead and only then sets the guest flags. Because the
		/// Invoke is delayed, the flags are already set when AgreeToS runs.
		/// </summary>
		public void CheckDirectLinkLaunchByCloudGaming()
		{
			if (!UniversalDeepLinkManager.IsDefaultStart && AppConfig.IsCloudGaming)
			{
				Invoke("AgreeToS", 0.3f);
				AppConfig.IsJoinGuest = true;
				AppConfig.IsUseAllAbility = false;
			}
		}

		/// <summary>
		/// Waits one frame after AgreeToS activates the start button, then asks that button's
		/// UiColliderTitle component to start login by itself.
		/// </summary>
		private IEnumerator AutoStartDelay()
		{
			yield return null;
			startLoginButton.GetComponent<UiColliderTitle>().AutoStart();
		}

		/// <summary>
		/// Waits 0.3 seconds of scaled time, then agrees to the terms.
		/// </summary>
		private IEnumerator AgreeDelay()
		{
			yield return new WaitForSeconds(0.3f);
			AgreeToS();
		}

		/// <summary>
		/// Turns off only the Canvas component, so the screen stops drawing while this object's
		/// Update, OnGUI and coroutines keep running. Inactive, by contrast, deactivates the whole
		/// GameObject.
		/// </summary>
		public void SetCanvasEnabled(bool enabled)
		{
			GetComponent<Canvas>().enabled = enabled;
		}

		/// <summary>
		/// In Ticket flow, Life opens an external registration page and other projects open a
		/// blocking new-account popup. Every other flow opens the account entry popup.
		/// </summary>
		public void OnClickSignin()
		{
			if (AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				if (AppConfig.projectId == AppConfig.ProjectId.Life)
				{
					DeltaUtility.OpenUrl("https://ticket-register.example/event/register");
				}
				else
				{
					PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", block: true);
				}
			}
			else
			{
				PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup");
			}
		}

		/// <summary>
		/// The prompt is fixed bilingual text because no language has been chosen yet. Each button
		/// sets the language, rewrites the button label, and reapplies the 2D localized labels
		/// under this transform.
		/// </summary>
		private void LanguageSelect()
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", block: true)).Initialize("Confirmation", "Please select your language.\n(You can change the language you use at any timefrom the title screen.)\n使用する言語を選択してください\n(使用する言語はタイトル画面からいつでも変更できます。）", new Common2ButtonPopup.Param("English", delegate
			{
				Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.English);
				languageSettingText.text = "Language Setting";
				Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
			}, close: true), new Common2ButtonPopup.Param("日本語", delegate
			{
				Singleton<ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
				languageSettingText.text = "言語設定";
				Singleton<LocalizeTextManager>.Instance.SetUITexts(base.transform, localizeTexts2d, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_TITLE2D)));
			}, close: true));
		}

		/// <summary>
		/// Only a device whose info has newUuid set goes through the terms step. Any other device
		/// agrees at once. For a new device the terms button is shown first. Then the first
		/// matching case wins: Life, Chemistry, a clicked link or cloud gaming agree immediately,
		/// and anything else opens the policy popup.
		/// </summary>
		private void OpenCheckTermsOfService()
		{
			if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData().newUuid)
			{
				checkTermsOfServiceButton.SetActive(value: true);
				startLoginButton.SetActive(value: false);
				if (AppConfig.projectId == AppConfig.ProjectId.Life)
				{
					AgreeToS();
				}
				else if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
				{
					AgreeToS();
				}
				else if (AppConfig.LinkClicked)
				{
					AgreeToS();
				}
				else if (AppConfig.IsCloudGaming)
				{
					AgreeToS();
				}
				else
				{
					PopupCheckTermsOfService popupCheckTermsOfService = (PopupCheckTermsOfService)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/UserPolicyPopup");
					// The popup always gets the Delta project id. Pike and Life chain a second
					// notice on agreement and reach AgreeToS only through it. The default case
					// agrees directly. Disagreeing keeps the terms button showing.
					switch (AppConfig.projectId)
					{
					case AppConfig.ProjectId.Pike:
						popupCheckTermsOfService.Initialize(AppConfig.ProjectId.Delta, delegate
						{
							OpenCheckNotice(AppConfig.projectId);
						}, DisagreeToS);
						break;
					case AppConfig.ProjectId.Life:
						popupCheckTermsOfService.Initialize(AppConfig.ProjectId.Delta, delegate
						{
							OpenCheckNotice(AppConfig.projectId);
						}, DisagreeToS);
						break;
					default:
						popupCheckTermsOfService.Initialize(AppConfig.ProjectId.Delta, AgreeToS, DisagreeToS);
						break;
					}
				}
			}
			else
			{
				AgreeToS();
			}
		}

		/// <summary>
		/// The switch reads AppConfig.projectId rather than the parameter. The parameter is only
		/// passed on to the popup's Initialize. Pike gets its own popup type, and every other
		/// project reuses the general policy popup.
		/// </summary>
		private void OpenCheckNotice(AppConfig.ProjectId projectId)
		{
			switch (AppConfig.projectId)
			{
			case AppConfig.ProjectId.Pike:
				((PopupCheckTermsOfService_Pike)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/UserPolicy_PikePopup")).Initialize(projectId, AgreeToS, DisagreeToS);
				break;
			default:
				((PopupCheckTermsOfService)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/UserPolicyPopup")).Initialize(projectId, AgreeToS, DisagreeToS);
				break;
			}
		}

		/// <summary>
		/// Swaps the terms button for the start button. Calling it again only repeats the same
		/// state, except that each call with LinkClicked set starts another auto-start coroutine.
		/// </summary>
		public void AgreeToS()
		{
			checkTermsOfServiceButton.SetActive(value: false);
			startLoginButton.SetActive(value: true);
			if (AppConfig.LinkClicked)
			{
				StartCoroutine(AutoStartDelay());
			}
		}

		/// <summary>
		/// Restores the state from before agreement, so the user can reopen the terms through the
		/// terms button.
		/// </summary>
		private void DisagreeToS()
		{
			checkTermsOfServiceButton.SetActive(value: true);
			startLoginButton.SetActive(value: false);
		}

		public void OpenInherit()
		{
			PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup");
		}

		public void Active()
		{
			base.gameObject.SetActive(value: true);
		}

		public void Inactive()
		{
			base.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Opens a confirmation popup. OK clears the web, PDF, thumbnail, asset-bundle, master-data
		/// and face-picture caches, marks asset bundles unloaded, and resets the masters for the
		/// current language. Cancel only closes the popup.
		/// </summary>
		public void ClearCache()
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_1_1"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
			{
				if (AppConfig.VRoidEnabled)
				{
					SingletonMonoBehaviour<VRoidLoader>.Instance.CleanCache();
				}
				ThreadFileLoaderManager.DeleteCacheFolder();
				IW_BridgeGimmick.DeletePDFCacheFolder();
				IW_BridgeGimmick.DeleteThumbnailCacheFolder();
				SingletonMonoBehaviour<AssetBundleManager>.Instance.ClearAllAssetBundleCaches();
				SingletonMonoBehaviour<MasterDataManager>.Instance.DeleteAllCache();
				SingletonMonoBehaviour<FacePictureLoader>.Instance.CleanCache();
				AppConfig.Instance.SetLoadedAssetBundle(value: false);
				SingletonMonoBehaviour<MasterDataManager>.Instance.ResetMasters(Singleton<ApplicationLanguage>.Instance.Language);
				// Input on this canvas stays blocked from here until the masters finish reloading
				// from StreamingAssets. The captured raycaster is re-enabled in the load callback.
				GraphicRaycaster gaphicRaycaster = GetComponent<GraphicRaycaster>();
				gaphicRaycaster.enabled = false;
				SaveDataManager.DeleteKey_Environment("UseEmailKey");
				if (AppConfig.UseLocalMasterData)
				{
					AppConfig.IosCopyMasterDataFromStreamingToPersistent();
				}
				StartCoroutine(SingletonMonoBehaviour<MasterDataManager>.Instance.LoadMastersFromStreamingAssets(delegate
				{
					gaphicRaycaster.enabled = true;
				}));
				// Runs right after the reload coroutine starts, so the completion popup can appear
				// while input is still blocked.
				ClearCacheEnd();
			}, close: true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, close: true, "se_common_cancel"));
		}

		/// <summary>
		/// The message is a fixed Japanese string and is not localized. The popup has no callbacks.
		/// </summary>
		public void ClearCacheEnd()
		{
			((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "キャッシュをクリアしました。", null, null, notBlock: true);
		}

		public void ClearDevice()
		{
			// Bundles the credential wipe, label refreshes and completion popup into one action,
			// so both confirmation paths run the same steps.
			UnityEngine.Events.UnityAction action = delegate
			{
				ClearDeviceQuick();
				UpdateDataDownloadText();
				UpdateNeedAssetBundleText();
				ClearDeviceEnd();
			};
			string text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_2_1");
			// With both easy login and auto login enabled, a red warning is appended and a second
			// confirmation through ClearDevice2 is needed before the action runs.
			if (AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
			{
				text += "\n\n";
				text += $"<color=red>{"メールアドレス連携をしていないため、デバイス情報を\nクリアすると現在のアカウントは使用できなくなります。"}</color>";
			}
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), text, new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
			{
				if (AppConfig.EasyLoginEnabled && AppConfig.AutoLoginEnabled)
				{
					ClearDevice2(action);
				}
				else
				{
					action?.Invoke();
				}
			}, close: true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, close: true, "se_common_cancel"));
		}

		/// <summary>
		/// Second confirmation popup. Only OK runs the passed action. Cancel drops it, and a null
		/// action does nothing.
		/// </summary>
		public void ClearDevice2(UnityEngine.Events.UnityAction action)
		{
			string text = "本当にデバイス情報をクリアしますか？";
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), text, new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
			{
				action?.Invoke();
			}, close: true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, close: true, "se_common_cancel"));
		}

		/// <summary>
		/// The callback is passed as the popup's second delegate, so the terms check runs again
		/// after the completion popup closes, using the device info that was just reinitialized.
		/// </summary>
		public void ClearDeviceEnd()
		{
			((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), "デバイス情報をクリアしました。", null, delegate
			{
				OpenCheckTermsOfService();
			}, notBlock: true);
		}

		/// <summary>
		/// Blanks only the current registration mode's keys. Example: mode Auto blanks
		/// "Delta_DeviceUUID_Auto" and "Delta_DevicePassword_Auto", while the other mode's values
		/// stay stored. The environment store is saved before user data is deleted. AppConfig is
		/// then cleared and its environment settings restored, and the device info is rebuilt last.
		/// </summary>
		public static void ClearDeviceQuick()
		{
			SaveDataManager.SetString_Environment($"Delta_DeviceUUID_{SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode}", string.Empty);
			SaveDataManager.SetString_Environment($"Delta_DevicePassword_{SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode}", string.Empty);
			SaveDataManager.Save_Environment();
			SaveDataManager.DeleteAll_UserData();
			AppConfig.Instance.Clear();
			AppConfig.Instance.RestoreEnvSetting();
			AppConfig.Instance.UpdateFrameRate(true);
			AppConfig.Instance.Reflect();
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();
		}

		/// <summary>
		/// On OK, logs out of the avatar hub and clears all data stored by the embedded web view.
		/// Cancel does nothing.
		/// </summary>
		public void LogoutVRoidHub()
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button"))?.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_3_1"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), delegate
			{
				SingletonMonoBehaviour<VRoidLoader>.Instance.Logout();
				Vuplex.WebView.Web.ClearAllData();
			}, close: true, "se_common_ok"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, close: true, "se_common_cancel"));
		}

		/// <summary>
		/// The negated value goes through SetConfirmAssetBundle rather than straight to the field,
		/// then the label is refreshed to match.
		/// </summary>
		public void ChangeDataDownload()
		{
			AppConfig.Instance.SetConfirmAssetBundle(!AppConfig.Instance.confirmAssetBundle);
			UpdateDataDownloadText();
		}

		private void UpdateDataDownloadText()
		{
			if ((bool)dataDownloadText)
			{
				// Puts ON or OFF into the localized template's first placeholder.
				dataDownloadText.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_4_1"), AppConfig.Instance.confirmAssetBundle ? "ON" : "OFF");
			}
		}

		/// <summary>
		/// Flips between Auto and Manual. Any other mode is left as it is but is still saved as an
		/// int. Device info is reinitialized and the terms check rerun because the stored
		/// credentials are keyed by this mode.
		/// </summary>
		public void ChangeLoginMode()
		{
			if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto)
			{
				SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Manual;
			}
			else if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Manual)
			{
				SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode = DeviceTypeManager.AccountRegistrationMode.Auto;
			}
			SaveDataManager.SetInt_Environment("DeltaAccountRegistrationMode", (int)SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode);
			UpdateLoginModeText();
			SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();
			OpenCheckTermsOfService();
		}

		private void UpdateLoginModeText()
		{
			if ((bool)loginModeText)
			{
				loginModeText.text = $"LoginMode : {SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode.ToString()}";
			}
		}

		/// <summary>
		/// Works only in Ticket flow. NeedAssetBundle is flipped in memory and not saved here.
		/// </summary>
		public void ChangeNeedAssetBundle()
		{
			if (AppConfig.flowType == AppConfig.FlowType.Ticket)
			{
				AppConfig.NeedAssetBundle = !AppConfig.NeedAssetBundle;
				UpdateNeedAssetBundleText();
			}
		}

		/// <summary>
		/// Besides the label, this decides whether the download button is visible in Ticket flow.
		/// Example: NeedAssetBundle ON shows "NeedAssetBundle : ON" and hides the download button.
		/// Outside Ticket flow, or without the label, nothing changes.
		/// </summary>
		private void UpdateNeedAssetBundleText()
		{
			if (AppConfig.flowType == AppConfig.FlowType.Ticket && (bool)needAssetBundleText)
			{
				needAssetBundleText.text = $"NeedAssetBundle : {(AppConfig.NeedAssetBundle ? "ON" : "OFF")}";
				if ((bool)dataDownloadButton)
				{
					if (AppConfig.NeedAssetBundle)
					{
						dataDownloadButton.SetActive(value: false);
					}
					else
					{
						dataDownloadButton.SetActive(value: true);
					}
				}
			}
		}

		/// <summary>
		/// The new value is saved under "DeltaDebugModeEnabled" before the label is refreshed, so
		/// the saved value and the label match.
		/// </summary>
		public void ChangeDebugMode()
		{
			AppConfig.debugModeEnabled = !AppConfig.debugModeEnabled;
			SaveDataManager.SetBool_Environment("DeltaDebugModeEnabled", AppConfig.debugModeEnabled);
			UpdateDebugModeText();
		}

		private void UpdateDebugModeText()
		{
			if ((bool)debugModeText)
			{
				debugModeText.text = $"DebugMode : {(AppConfig.debugModeEnabled ? "ON" : "OFF")}";
			}
		}

		public void ChangeLanguageSetting()
		{
			LanguageSelect();
		}

		/// <summary>
		/// Writes the current language enum name into the language button label, unlike the fixed
		/// text set in Initialize and LanguageSelect.
		/// </summary>
		private void UpdateLanguageSettingText()
		{
			if ((bool)languageSettingText)
			{
				languageSettingText.text = $"Language : {Singleton<ApplicationLanguage>.Instance.Language}";
			}
		}

		/// <summary>
		/// Opens the voice-chat debug popup with null for both initialization arguments.
		/// </summary>
		public void OpenDebugVoiceChatParam()
		{
			((DebugVoiceChatParam)PopupManager.Instance.OpenPopup("DebugObject/DebugVoiceChatParam")).Initialize(null, null);
		}

		/// <summary>
		/// Both texts are written only when the panel exists. The two text references themselves
		/// are not null-checked.
		/// </summary>
		public void OpenMaintenance(string title, string body)
		{
			if ((bool)maintenanceMain)
			{
				maintenanceMain.SetActive(value: true);
				maintenanceTitleText.text = title;
				maintenanceBodyText.text = body;
			}
		}

		public void CloseMaintenance()
		{
			if ((bool)maintenanceMain)
			{
				maintenanceMain.SetActive(value: false);
			}
		}

		/// <summary>
		/// Each call starts a new check coroutine. The button is blocked only by the interactable
		/// flag that MaintenanceCheck sets, and only for clicks through that button.
		/// </summary>
		public void UpdateMaintenance()
		{
			if ((bool)maintenanceMain)
			{
				StartCoroutine(MaintenanceCheck(IntervalTimeSec));
			}
		}

		/// <summary>
		/// The version request runs on its own. Its callback fires when the response arrives,
		/// independent of the wait loop. The loop adds scaled frame time, so with a time scale of
		/// zero the button would stay disabled.
		/// </summary>
		private IEnumerator MaintenanceCheck(float waitTime)
		{
			maintenanceUpdateButton.interactable = false;
			BaseRequestData requestData = CheckVersionContainer.GetRequestData(Application.version);
			SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, requestData, delegate
			{
				CheckVersionResponse response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
				if (response.__bas.result == "OK")
				{
					if (response.__bas.isMaintenance == 1)
					{
						// The maintenance dates are cut to their first 16 characters before being
						// put into the localized body.
						OpenMaintenance(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_5_1"), string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_5_2"), response.__bas.maintenanceStartDate.Substring(0, 16), response.__bas.maintenanceEndDate.Substring(0, 16)));
						// During maintenance, a version mismatch asks for an update at once.
						// Without maintenance, the panel closes and the same check waits until the
						// OK popup closes.
						if (Application.version != response.__dat.appVersion)
						{
							titleScene_.UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
						}
					}
					else
					{
						CloseMaintenance();
						((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok")).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titleui_6_1"), null, delegate
						{
							if (Application.version != response.__dat.appVersion)
							{
								titleScene_.UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
							}
						}, notBlock: true);
					}
				}
				else
				{
					// A result other than "OK" opens an API error popup with the server's message
					// and code, and leaves the maintenance panel unchanged.
					ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
				}
			});
			float currentTime = 0f;
			while (currentTime < waitTime)
			{
				currentTime += Time.deltaTime;
				yield return null;
			}
			maintenanceUpdateButton.interactable = true;
			yield return null;
		}

		/// <summary>
		/// Under cloud gaming, the Disabled popup is shown instead, and cancelcallback is never
		/// invoked on that path.
		/// </summary>
		public static void NeedTicket(Action cancelcallback = null)
		{
			if (AppConfig.IsCloudGaming)
			{
				Disabled();
				return;
			}
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", block: true)).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_function"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_select1"), delegate
			{
				DeltaUtility.OpenUrl(AppConfig.TicketURL);
			}), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_cancel"), delegate
			{
				cancelcallback?.Invoke();
			}));
		}

		/// <summary>
		/// Blocking popup that offers the app download page from ProductURL. The cancel button only
		/// closes it.
		/// </summary>
		public static void Disabled()
		{
			((Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", block: true)).Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_caution_title"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_cloud_function"), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_download_life_app"), delegate
			{
				DeltaUtility.OpenUrl(Singleton<ProductURL>.Instance.DownloadApp);
			}), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_guestlogin_cancel"), delegate
			{
			}));
		}

		/// <summary>
		/// Confirming the start popup sends a version request and opens the running-test popup
		/// right away. The response advances the load progress and shows an API error on a non-OK
		/// result. A transport error shows network guidance whose end button clears pending
		/// requests and quits.
		/// </summary>
		public void NetworkTest()
		{
			// The popup is cast to Component so its child TestStartPopup can be found. If no child
			// is found, the null-conditional call below skips Initialize.
			TestStartPopup componentInChildren = ((Component)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/TestStartPopup")).GetComponentInChildren<TestStartPopup>();
			TestStartPopup.Param param = new TestStartPopup.Param("OK", delegate
			{
				BaseRequestData requestData = CheckVersionContainer.GetRequestData(Application.version);
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, requestData, delegate
				{
					CheckVersionResponse response = CheckVersionContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					SingletonMonoBehaviour<LoadManager>.Instance.ProgressNext();
					if (!(response.__bas.result == "OK"))
					{
						ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
					}
				}, delegate(int i, ErrorContainer e)
				{
					int value = 100;
					string empty = string.Empty;
					string empty2 = string.Empty;
					empty = empty + "社内ネットワークを利用している場合は\n" + "このアプリが対応していない可能性があるため\n" + "直接インターネットに接続するPC（自宅PCなど）や\n" + "スマートフォンでアクセスしてください。\n" + "\n" + "社内ネットワークの設定変更ができる場合は\n" + "下記のボタンをクリックして設定内容をご確認ください。";
					empty2 += "もしくは、PocketWiFiやテザリング、家庭用ルータなど、\n";
					empty2 += "接続制限なくインターネットに繋がる回線でお試し下さい。";
					ErrorPopup.CreateTypeAPI(empty, empty2, "ネットワーク設定", "https://network-guide.example/network/network.pdf", value)?.EndAppButtonSetting(delegate
					{
						SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
						Application.Quit();
					});
				});
				((NetworkTestPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NetworkTestPopup")).Initialize("テスト実行中", new NetworkTestPopup.Param("閉じる", NetworkTestPopup.CloseTest), BenchmarkBase.PopupType.NETWORK_TEST);
			});
			// The start text fills its data-size and duration estimates from the first two
			// StartDialogValue entries.
			componentInChildren?.Initialize("接続テスト", $"サーバー接続の簡易的なテストを行い、\nプレイに問題がないか結果を表示します。", $"テスト結果は個人情報を含まない形で品質向上のため利用させていただきます。\n(通信量：約{BenchmarkBase.StartDialogValue[0]}MB、所要時間：約{BenchmarkBase.StartDialogValue[1]}秒)", param);
		}

		/// <summary>
		/// Draws a 200 by 300 area at x 0, y 100. Each Toggle returns its possibly changed value,
		/// which is written straight back to the static flag on every GUI event.
		/// </summary>
		private void OnGUI()
		{
			if (debugTestFlag)
			{
				GUI.color = Color.blue;
				GUILayout.BeginArea(new Rect(0f, 100f, 200f, 300f));
				GUILayout.BeginVertical();
				GUILayout.Label("Shift+Altを押しながらPで表示切替");
				serverGetFlag = GUILayout.Toggle(serverGetFlag, "サーバー一覧取得成功");
				networkSpeedFlag = GUILayout.Toggle(networkSpeedFlag, "通信速度成功");
				webServerFlag = GUILayout.Toggle(webServerFlag, "Webサーバー接続テスト成功");
				apiServerFlag = GUILayout.Toggle(apiServerFlag, "APIサーバー接続テスト成功");
				appRTProxyFlag = GUILayout.Toggle(appRTProxyFlag, "アプリRTProxy接続テスト成功");
				voiceChatRTProxyFlag = GUILayout.Toggle(voiceChatRTProxyFlag, "VCRTProxy接続テスト成功");
				appRTFlag = GUILayout.Toggle(appRTFlag, "アプリRT接続テスト成功");
				voiceChatRTFlag = GUILayout.Toggle(voiceChatRTFlag, "VCRT接続テスト成功");
				videoServerFlag = GUILayout.Toggle(videoServerFlag, "動画サーバー接続テスト成功");
				inquiryConnectFlag = GUILayout.Toggle(inquiryConnectFlag, "お問い合わせ接続成功");
				GUILayout.EndVertical();
				GUILayout.EndArea();
			}
		}

		/// <summary>
		/// Returns unless either Shift and either Alt are held, P is pressed in this frame, and the
		/// project is Chemistry. The panel then toggles only on the Test01 and ODev04 targets, and
		/// Release leaves it unchanged.
		/// </summary>
		private void Update()
		{
			if ((!Input.GetKey(KeyCode.RightShift) && !Input.GetKey(KeyCode.LeftShift)) || (!Input.GetKey(KeyCode.RightAlt) && !Input.GetKey(KeyCode.LeftAlt)) || !Input.GetKeyDown(KeyCode.P) || AppConfig.projectId != AppConfig.ProjectId.Chemistry)
			{
				return;
			}
			switch (WebRequestManager.URLtype)
			{
			case WebRequestManager.ConnectURLtype.Test01:
			case WebRequestManager.ConnectURLtype.ODev04:
				debugTestFlag = !debugTestFlag;
				break;
			case WebRequestManager.ConnectURLtype.Release:
				break;
			}
		}
	}
}
