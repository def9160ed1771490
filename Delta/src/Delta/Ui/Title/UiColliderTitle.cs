/*
 * Handles the title-screen button press by choosing how to leave the title screen for the main
 * scene. The choice depends on the flow type, the account registration mode and the deep-link
 * start state. Some branches switch scenes directly. The others first post an account token check
 * built from saved environment values, then branch on the server's enable flag. Flags such as
 * AutoLoginEnabled are saved just before the scene change. The avatar benchmark is stopped once a
 * branch has been started.
 */
using Delta.Avatar;
using Delta.Avatar.Benchmark;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Webview;

namespace Delta.Ui.Title
{
	public class UiColliderTitle : UiColliderButton
	{
		protected override void BtAction()
		{
			// Basic flow with VRoid enabled only logs an error and returns, so there is no scene
			// change and the benchmark is not stopped.
			if (AppConfig.flowType == AppConfig.FlowType.Basic && AppConfig.VRoidEnabled)
			{
				UnityEngine.Debug.LogError("VRroid cannot be used when the flow type is basic.");
				return;
			}
			if (AppConfig.flowType == AppConfig.FlowType.Basic && SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode == DeviceTypeManager.AccountRegistrationMode.Auto)
			{
				// The login flag is saved and the scene changed only inside the fade-out callback,
				// after the screen has faded.
				SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(delegate()
				{
					SaveDataManager.SetBool_Environment("AutoLoginEnabled", true);
					SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
				});
			}
			else if (!UniversalDeepLinkManager.IsDefaultStart)
			{
				// A deep-link start that is not a guest direct link sets auto-login and changes
				// scene at once, without a fade.
				if (!UniversalDeepLinkManager.IsGuestDirectLink)
				{
					SaveDataManager.SetBool_Environment("AutoLoginEnabled", true);
					SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
				}
				else
				{
					string accountToken = SaveDataManager.GetString_Environment("AccountToken", null);
					string characterUuid = SaveDataManager.GetString_Environment("CharacterUuid", null);
					// The device UUID key embeds the registration mode, so each mode reads its own
					// stored UUID.
					string deviceUuid = SaveDataManager.GetString_Environment(string.Format("Delta_DeviceUUID_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), null);
					BaseRequestData requestData = AccountTokenCheckContainer.GetRequestData(UnityEngine.Application.version, (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice, deviceUuid, characterUuid, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData().location, accountToken);
					SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/token_check", WebRequestManager.ReceiveType.Json, requestData, delegate()
					{
						AccountTokenCheckResponse response = AccountTokenCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
						// The server's enable flag is stored globally before the fade, so it is
						// already set when the main scene loads.
						AppConfig.AccountTokenCheck = response.__dat.enable;
						SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(delegate()
						{
							// When the token check is not enabled, auto-login and forced
							// account-name entry are both switched on before the scene change.
							if (!response.__dat.enable)
							{
								SaveDataManager.SetBool_Environment("AutoLoginEnabled", true);
								SaveDataManager.SetBool_Environment("ForceInputAccountName", true);
							}
							SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
						});
					}, null);
				}
			}
			else
			{
				// On a default start the same token check is sent, but its response picks a login
				// route in priority order: valid token, auto-login, HHID webview, then the login
				// popup.
				string accountToken = SaveDataManager.GetString_Environment("AccountToken", null);
				string characterUuid = SaveDataManager.GetString_Environment("CharacterUuid", null);
				string deviceUuid = SaveDataManager.GetString_Environment(string.Format("Delta_DeviceUUID_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), null);
				BaseRequestData requestData = AccountTokenCheckContainer.GetRequestData(UnityEngine.Application.version, (int)SingletonMonoBehaviour<DeviceTypeManager>.getInstance.RequestDevice, deviceUuid, characterUuid, SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData().location, accountToken);
				SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("account/token_check", WebRequestManager.ReceiveType.Json, requestData, delegate()
				{
					AccountTokenCheckResponse response = AccountTokenCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
					AppConfig.AccountTokenCheck = response.__dat.enable;
					if (response.__dat.enable)
					{
						// Open popups are all closed before the fade-out and scene change.
						PopupManager.Instance.CloseAllPopup(delegate()
						{
							SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(delegate()
							{
								SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
							});
						});
						return;
					}
					if (AppConfig.AutoLoginEnabled)
					{
						SingletonMonoBehaviour<LoadManager>.Instance.ScreenFadeOut(delegate()
						{
							SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_Main);
						});
						return;
					}
					// The HHID webview is used only for the Life project; otherwise the checks
					// continue.
					if (AppConfig.HHIDLoginEnabled && AppConfig.projectId == AppConfig.ProjectId.Life)
					{
						SingletonMonoBehaviour<WebviewControl>.Instance.OpenHHIDLoginWebview();
						return;
					}
					if (AppConfig.EasyLoginEnabled)
					{
						PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
						return;
					}
					// When no earlier route applies, the account login popup is shown and the
					// title scene stays.
					PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
				}, null);
			}
			// This runs right after a request is started, so it comes before any response
			// callback.
			SingletonMonoBehaviour<BenchmarkAvatar>.Instance.StopBenchmark();
		}

		/// <summary>
		/// Lets other code run the same title action without a button press.
		/// </summary>
		public void AutoStart()
		{
			this.BtAction();
		}
	}
}
