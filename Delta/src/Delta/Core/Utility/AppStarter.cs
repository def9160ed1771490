/*
 * Runs the app's one-time startup as a coroutine and then checks the client version with the
 * server. Start copies the inspector settings into static AppConfig and the network settings, and
 * derives the app id from the project id. It then creates the shared managers, loads master data
 * and the language, reads deep-link parameters and starts the avatar loaders. Last it calls
 * VersionCheck, whose success callback applies the server URLs and moves to the next scene. The
 * static initialized_ flag makes a later Start skip the setup and only repeat the version check.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Core.Utility
{ 
    public class AppStarter : SingletonMonoBehaviour<AppStarter>
    {
        [SerializeField]
        public AppConfig.ProjectId projectId;
        [SerializeField]
        public AppConfig.FlowType flowType;

        [SerializeField]
        public Device.DeviceTypeManager.Device createDeviceType = Device.DeviceTypeManager.Device.Pc;
        public static Device.DeviceTypeManager.Device device;
        /// <summary>
        /// Static, so it outlives this instance: once any AppStarter has finished Start, every
        /// later instance only runs VersionCheck.
        /// </summary>
        private static bool initialized_ = false;
            
        public bool SSLEnabled = true;

        [SerializeField]
        public Network.WebRequest.WebRequestManager.ConnectURLtype ConnectURLtype;

        [SerializeField]
        public bool VoiceChatEnabled;

        [SerializeField]
        public bool VRoidEnabled;

        [SerializeField]
        public bool VrcEnabled;

        //泊品種以外はアバターデフォルト値はfalseでよし
        [SerializeField]
        public bool DefaultAvatarEnabled;

        [SerializeField]
        public bool HHIDLoginEnabled = true;

        [SerializeField]
        public bool LocalizeCheckEnabled;

        public bool isCloudGaming = false;

        public string WorldId { get; set; }

        /// <summary>
        /// Set only when the URL type is not Release; VersionCheck updates its connect type if it
        /// switches to the review server.
        /// </summary>
        Ui.Common.ProjectStatusWindow projectStatusWindow_ = null;

        protected void OnApplicationPause(bool pauseStatus)
        {
            // Only a resume (pauseStatus false) clears the flag; pausing leaves it as it is.
            if (pauseStatus == false)
            {
                RuntimePermissionHelper.permissionRequested = false;
            }
        }

        IEnumerator Start()
        {
            AppConfig.ResetLinkToEvent();
            Ui.Common.ErrorPopup.Clear();

            AppConfig.MaintenanceCheckEnabled = true;

            // On a repeat start the steps below are skipped, but the error popups, the event links
            // and the maintenance flag above are still reset.
            if (initialized_ == true)
            {
                VersionCheck();
                yield break;
            }

            Application.targetFrameRate = 15;

            if (AppConfig.SRDebugEnabled)
            {
                SRDebug.Init();
                SRF.Service.SRServiceManager.GetService<SRDebugger.Services.IDebugTriggerService>().Position = SRDebugger.PinAlignment.TopCenter;
                SRDebug.Instance.IsTriggerEnabled = false;
            }

            Debug.unityLogger.logEnabled = true;

            AppConfig.projectId = projectId;
            if (AppConfig.projectId == AppConfig.ProjectId.Delta)
            {
                AppConfig.appId = AppConfig.AppId.xrcloud;
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                //アクアリウム
                AppConfig.appId = AppConfig.AppId.zalvivex;
                AppConfig.ticketBoughtProductName = "ZALVIVEX";
                // This runs before the copy into AppConfig below, so for Pike the inspector value
                // is always overridden with false. Other projects keep the inspector value.
                DefaultAvatarEnabled = false;
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                AppConfig.appId = AppConfig.AppId.digital_koshien;
                AppConfig.ticketBoughtProductName = "digital_dalrolor";
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
            {
                AppConfig.appId = AppConfig.AppId.icho_2021_japan;
                AppConfig.ticketBoughtProductName = "brivazo_2021_japan";
            }

            AppConfig.flowType = flowType;

            AppConfig.VoiceChatEnabled = VoiceChatEnabled;
            AppConfig.VRoidEnabled = VRoidEnabled;
            AppConfig.VRCEnabled = VrcEnabled;
            AppConfig.DefaultAvatarEnabled = DefaultAvatarEnabled;
            AppConfig.LocalizeCheckEnabled = LocalizeCheckEnabled;
            // Life always enables this login, whatever the inspector says; other projects use the
            // inspector value.
            AppConfig.HHIDLoginEnabled = (AppConfig.projectId == AppConfig.ProjectId.Life) || HHIDLoginEnabled;
            AppConfig.IsCloudGaming = isCloudGaming;

            GameObject go;

            //[Develop/Release]
            var m_Evn = "Release";
            // The environment name is fixed here, so the app parameters are always set for
            // "Release" under the project id's name.
            AppConfig.Instance.SetAppParamData(AppConfig.projectId.ToString(), m_Evn);

            AppConfig.Instance.BuildVersion();

            Network.WebRequest.WebRequestManager.URLtype = ConnectURLtype;
            Network.WebRequest.WebRequestManager.SSLEnabled = SSLEnabled;

            device = createDeviceType;

            SaveData.SaveDataManager.Initialize(); // DebugModeEnabled判定前に呼ぶ必要がある

            // Defaults to false when no value is saved under this key.
            AppConfig.debugModeEnabled = SaveData.SaveDataManager.GetBool_Environment("DeltaDebugModeEnabled", false);

            SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.device = device;
            // The saved int is cast to the enum; with nothing saved, the LogIdAndPassword mode is
            // used.
            SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.accountRegistrationMode = (Device.DeviceTypeManager.AccountRegistrationMode)SaveData.SaveDataManager.GetInt_Environment("DeltaAccountRegistrationMode", (int)Device.DeviceTypeManager.AccountRegistrationMode.LogIdAndPassword);

            AppConfig.Instance.RestoreEnvSetting();
            AppConfig.Instance.UpdateFrameRate(true);

            Singleton<ProductURL>.Instance.Reset();

            // デバイス管理
            go = Resources.Load("Prefab/Device/PlayerDevice") as GameObject;
            // Each prefab is created only if Resources.Load found it. A missing prefab is skipped
            // without any error, and the startup goes on.
            if (go)
            {
                Instantiate(go);
            }

            // ポップアップ
            go = Resources.Load("Prefab/Menu/PopUp/PopupManager") as GameObject;
            if (go)
            {
                // Only the PopupManager's object is kept across scene loads; later code reaches it
                // through PopupManager.Instance.
                DontDestroyOnLoad(Instantiate(go).GetComponent<Ui.Common.PopupManager>().gameObject);
            }

            //クリックブロッカー初期化
            Ui.Common.ClickBlocker.Setup();

            // MMVVサービス管理
            go = Resources.Load("Prefab/MMVV/MMVVServiceManager") as GameObject;
            if (go)
            {
                var manager = Instantiate(go);
                manager.name = "MMVVServiceManager";
            }
            go = Resources.Load("Prefab/ImageDistribution/ImageDistributionServiceManager") as GameObject;
            if (go)
            {
                var manager = Instantiate(go);
                manager.name = "ImageDistributionServiceManager";
            }

            // メンテナンスチェック
            go = Resources.Load("Prefab/Menu/_Main/MaintenanceCheck") as GameObject;
            if (go)
            {
                DontDestroyOnLoad(Instantiate(go).gameObject);
            }

            // ぐらとらす 日本語に
            if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
            {
                // Chemistry is the only project set up in English; all others get Japanese.
                Singleton<Language.ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.English);
            }
            else
            {
                Singleton<Language.ApplicationLanguage>.Instance.LanguageSetup(SystemLanguage.Japanese);
            }

            //アプリビルド時点でのローカルデータをコピーする
            if (AppConfig.UseLocalMasterData == true)
            {
                AppConfig.IosCopyMasterDataFromStreamingToPersistent();
            }

            // The master data manager is given the language chosen just above, so the language
            // setup must come first. The system texts are then taken from the masters loaded from
            // StreamingAssets.
            SingletonMonoBehaviour<Network.Master.MasterDataManager>.Instance.Init(Singleton<Language.ApplicationLanguage>.Instance.Language);
            Singleton<Language.LocalizeTextManager>.Instance.Initialize();
            yield return SingletonMonoBehaviour<Network.Master.MasterDataManager>.Instance.LoadMastersFromStreamingAssets();
            Singleton<Language.ApplicationLanguage>.Instance.SetMasterText(Language.Localizer.Type.System, SingletonMonoBehaviour<Network.Master.MasterDataManager>.Instance.GetMasterData<Network.Master.LocalizeSystemTextMaster>());

            // The coroutine waits one second before the current scene is initialized.
            yield return new WaitForSeconds(1.0f);
            if (SingletonMonoBehaviour<SceneManager>.Instance)
            {
                SingletonMonoBehaviour<SceneManager>.Instance.CurrentSceneInitialize();
            }

            // The body is empty, so only the access to Instance itself has any effect.
            if (SingletonMonoBehaviour<Core.GameTime.GameTimeManager>.Instance) { }

            // アプリのコントローラー設定読み込み
            SingletonMonoBehaviour<Device.MoveController>.Instance.AppConfigPropertySetting();
            AppConfig.Instance.Reflect();

            // サムネイルデフォルト指定と読み込み準備
            Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");

            //webview.
            SingletonMonoBehaviour<Webview.WebviewControl>.Instance.Initialized();

            // UI2D のローディングの配置をずらす
            if (SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.device < Device.DeviceTypeManager.Device.Desktop
                || SingletonMonoBehaviour<Device.DeviceTypeManager>.Instance.ui3D)
            {
                if (SingletonMonoBehaviour<Device.MoveManager>.Instance.HeadObj)
                {
                    Ui.Common.PopupManager.Instance.gameObject.transform.position
                        = SingletonMonoBehaviour<Device.MoveManager>.Instance.HeadObj.position
                          + SingletonMonoBehaviour<Device.MoveManager>.Instance.HeadObj.forward * 0.5f;
                }
                // The component is checked first so that it is never added twice.
                if (!Ui.Common.PopupManager.Instance.gameObject.GetComponent<Ui.Common.HeadFrontMove>())
                {
                    Ui.Common.PopupManager.Instance.gameObject.AddComponent<Ui.Common.HeadFrontMove>();
                }
            }

            Ui.Common.PopupManager.Instance.Initialize();

            SingletonMonoBehaviour<Ui.Common.UniversalDeepLinkManager>.Instance.Initialize();

            if (AppConfig.IsCloudGaming)
            {
                SingletonMonoBehaviour<InputFieldFocusObserve>.Instance.Initialize();
                SingletonMonoBehaviour<CloudGaming.TencentCloudGamingUDPController>.Instance.Initialize();

                // Full Screen mode
                Screen.fullScreen = true;
                Screen.SetResolution(1920, 1080, true); // 条件： 1920x1080 以下でないとモバイルデバイスで送れない            
            }

            // ［百科］モバイルによるユニバーサルリンク /m=1  WEB版URLにアクセスする場合は m=0モバイルコントローラーをオフにする
            if (Ui.Common.UniversalDeepLinkManager.IsExistsKey("mobile"))
            {
                // Only "1" turns the move control on; any other value, such as "0", turns it off.
                // Without the key the setting is left as it was.
                AppConfig.ShowMoveControl = Ui.Common.UniversalDeepLinkManager.GetParameter("mobile") == "1";
            }

            if (Ui.Common.UniversalDeepLinkManager.IsExistsKey("rm"))
            {
                // The world id from the link is stored for the later login, and then the coroutine
                // waits another second.
                SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.LoginWorldUuid = Ui.Common.UniversalDeepLinkManager.GetParameter("rm");
                yield return new WaitForSeconds(1.0f);
            }

            Debug.Log("初期ワールド " + WorldId);

            // VRoidローダー起動も先に起動しておく
            if (AppConfig.VRoidEnabled == true)
            {
                // The VRoid loader is kept over scene loads here; the VRC loader keeps itself.
                DontDestroyOnLoad(Instantiate(Resources.Load("Prefab/VRoid/VRoidLoader"), Vector3.zero, Quaternion.identity) as GameObject);
            }
            // VRCローダー起動
            if (AppConfig.VRCEnabled == true)
            {
                // This instance is not passed to DontDestroyOnLoad here.
                Instantiate(Resources.Load("Prefab/VRC/VrcAvatarLoader"), Vector3.zero, Quaternion.identity);
            }

            Ui.Common.ToastMessageManager.Setup();

            Ui.GameMenu.NormalVoiceChatManager.Setup();

            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                // Only the Life project sets up the intercom.
                Ui.GameMenu.CallIntercomManager.Setup();
            }
            Avatar.Default.FacePictureLoader.Setup();

            if (Network.WebRequest.WebRequestManager.URLtype != Network.WebRequest.WebRequestManager.ConnectURLtype.Release)
            {
                projectStatusWindow_ = Ui.Common.ProjectStatusWindow.ViewWindow(Network.WebRequest.WebRequestManager.URLtype);
            }

            // The flag is set before VersionCheck, so a retry through a new Start does not run the
            // setup again.
            initialized_ = true;
            VersionCheck();
        }

        /// <summary>
        /// Sends "check_version" with Application.version and handles the JSON reply in the
        /// callbacks. On an "OK" result it applies the server-sent URLs and moves to the next
        /// scene. An error result shows an API error popup, and a failed request shows a popup
        /// whose button quits the app.
        /// </summary>
        public void VersionCheck()
        {
            var body = Network.Container.CheckVersionContainer.GetRequestData(Application.version);

            SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest(
                "check_version",
                Network.WebRequest.WebRequestManager.ReceiveType.Json,
                body,
                () =>
                {
                    var response = Network.Container.CheckVersionContainer.GetResponse(SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.JsonText);
                    // Loading progress moves on before the result is checked, so it also moves on
                    // for an error reply.
                    SingletonMonoBehaviour<Ui.Common.Loading.LoadManager>.Instance.ProgressNext();
                    if (response.__bas.result == "OK")
                    {
                        SingletonMonoBehaviour<Core.Test.DebugOutText>.Instance.SetText("【AppVersion】\nクライアント:" + Application.version + "___サーバー:" + response.__dat.appVersion, 120);

                        // Each server URL is applied only when it is non-empty; otherwise the
                        // current value stays.
                        if (!string.IsNullOrEmpty(response.__dat.assetBundleServerUrl))
                        {
                            SingletonMonoBehaviour<Core.Asset_Bundle.AssetBundleManager>.Instance.URL = response.__dat.assetBundleServerUrl;
                        }

                        if (!string.IsNullOrEmpty(response.__dat.webViewServerUrl))
                        {
                            SingletonMonoBehaviour<Webview.WebviewControl>.Instance.ServerURL = response.__dat.webViewServerUrl;
                        }

                        // Any non-zero value means a review build. The request URL is switched
                        // first, and then the status window, the product URLs, the MMVV server IP
                        // and the environment settings are refreshed to use it.
                        if (response.__dat.isReviewVersion != 0)
                        {
                        // バージョンが審査中になったらレビューサーバーに接続する
                        Network.WebRequest.WebRequestManager.SetReviewUrl(response.__dat.reviewServerUrl);

                            if (projectStatusWindow_ != null)
                            {
                                projectStatusWindow_.SetConnectType(Network.WebRequest.WebRequestManager.URLtype);
                            }

                            Singleton<ProductURL>.Instance.Reset();

                        // 再初期化する
                        if (MMVVServiceManager.HasInstance)
                            {
                                MMVVServiceManager.Instance.UpdateServerIp();
                            }

                            AppConfig.Instance.RestoreEnvSetting();
                            AppConfig.Instance.UpdateFrameRate(true);
                            AppConfig.Instance.Reflect();
                        }

                    // 公開リソースサーバーURLを設定
                    if (!string.IsNullOrEmpty(response.__dat.resWebServerUrl))
                        {
                            Network.WebRequest.WebRequestManager.SetResourceURL(response.__dat.resWebServerUrl);
                        }

                        Network.Thumbnail.ThumbnailManager.Instance.AddLoadingImage("world", "Texture/Loading_Thumbnail_world");
                        Network.Thumbnail.ThumbnailManager.Instance.AddLoadingImage("user", "Texture/Loading_Thumbnail_user");
                        Network.Thumbnail.ThumbnailManager.Instance.AddLoadingImage("plain", "Texture/Loading_Thumbnail_Plain");

                    // ワードチェック 画面外のオブジェクトが起動となるのでキャストオフ
                    if (WordChecker.Instance) { }

                        // With a "ch" deep-link key the scene is changed to the word check, and
                        // NextScene is still called further down.
                        if (Ui.Common.UniversalDeepLinkManager.IsExistsKey("ch"))
                        {
                        // [開発手記]デバッグリンクから、ワードチェックに飛ばすときは、ここから遷移するとパラメータが残るので、気をつけるように
                        SingletonMonoBehaviour<SceneManager>.Instance.ChangeScene(SceneManager.SceneName.Normerel_WorldCheck);
                        }
                        SingletonMonoBehaviour<Avatar.UserInfoManager>.Instance.UserInfo.DeviceInfo.Initialize();

                    // スタート画面へ
                    SingletonMonoBehaviour<SceneManager>.Instance.NextScene();
                    }
                    else
                    {
                        Ui.Common.ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                    }
                },
                (i, e) =>
                {
                    // This same value is passed as the timer to both kinds of error popup below.
                    int errorResetTimer = 100;
                    Ui.Common.ErrorPopup errEntry;


                    // Life shows a fixed, project-specific two-part message with a
                    // network-settings link button; other projects show the localized system error
                    // text.
                    if (AppConfig.projectId == AppConfig.ProjectId.Life)
                    {
                    // ネットワークに拒否られてます問題用
                    string mainText = "";
                        string subText = "";
                        mainText += "社内ネットワークを利用している場合は\n";
                        mainText += "このアプリが対応していない可能性があるため\n";
                        mainText += "直接インターネットに接続するPC（自宅PCなど）や\n";
                        mainText += "スマートフォンでアクセスしてください。\n";
                        mainText += "\n";
                        mainText += "社内ネットワークの設定変更ができる場合は\n";
                        mainText += "下記のボタンをクリックして設定内容をご確認ください。";
                        subText += "もしくは、PocketWiFiやテザリング、家庭用ルータなど、\n";
                        subText += "接続制限なくインターネットに繋がる回線でお試し下さい。";
                        errEntry = Ui.Common.ErrorPopup.CreateTypeAPI(
                           mainText
                           , subText
                            , "ネットワーク設定", "https://network-guide.example/network/network.pdf"
                         , errorResetTimer);

                    }
                    else
                    { // デフォママ
                    errEntry = Ui.Common.ErrorPopup.CreateTypeAPI(
                    Language.ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_webrequestmanager_1_1")
                      , errorResetTimer
                       );
                    }

                    // The end button is set up only if a popup was created; it clears the pending
                    // requests and then quits.
                    if (errEntry != null)
                    {
                        errEntry.EndAppButtonSetting((Ui.Common.UiColliderBase endApp) => {
                            SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.ClearRequests();
                            Application.Quit();
                        });
                    }

                });
        
        }
    }
}
