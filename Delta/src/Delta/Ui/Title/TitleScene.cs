/*
 * Drives the title screen. Start loads the title UI; on devices below Mobile in
 * DeviceTypeManager.Device, or with ui3D set, it scales that UI by the camera rig, keeps it in
 * front of the head, and turns off back clicks and controller input. It then hands this component
 * to TitleUi. In the Ticket flow the canvas stays hidden until the OS version checker starts
 * VersionCheck, which asks the server for the app version, server URLs and maintenance state. A
 * version mismatch leads to UrgeAppUpdate, whose callback runs UpdateWindowsAPP to download and
 * launch an installer, or to open the URL, before quitting.
 */
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Test;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using Delta.Ui.GameMenu;
using Delta.Webview;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Twity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using VRoidSDK;

namespace Delta.Ui.Title
{
    public class TitleScene : MonoBehaviour
    {
        /// <summary>
        /// Set by UrgeAppUpdate only when a version is passed in. Because it is static, it outlives
        /// this scene object.
        /// </summary>
        private static string newVersion = null;

        void Start()
        {
            if (ClickBlocker.HasInstance)
            {
                ClickBlocker.Instance.CloseAll();
            }
            // If the prefab fails to load, all device-specific setup is skipped, but TitleUi is
            // still initialized below.
            GameObject popupObj = Resources.Load(UIPath.TitleUiPath) as GameObject;
            if (popupObj)
            {
                GameObject titleUiObj = Instantiate(popupObj);
                // Only these devices get the world-space setup; all other devices just switch the
                // camera to a solid-colour background.
                if (DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Mobile || DeviceTypeManager.Instance.ui3D)
                {
                    // Scales uniformly by the rig scale, e.g. a CameraRigScale of 2 gives (2, 2,
                    // 2).
                    titleUiObj.transform.localScale = new Vector3(1f, 1f, 1f) * MoveController.Instance.CameraRigScale;
                    HeadFrontMove headFrontMove = titleUiObj.GetComponent<HeadFrontMove>();
                    // Reuses a HeadFrontMove already on the prefab and adds one only when it is
                    // missing.
                    if (!headFrontMove)
                    {
                        headFrontMove = titleUiObj.AddComponent<HeadFrontMove>();
                    }
                    if (MoveManager.Instance.HeadObj)
                    {
                        // The 1.2 argument is multiplied by the rig scale, so a scale of 2 passes
                        // 2.4.
                        headFrontMove.SetMoveFront(MoveManager.Instance.HeadObj, 1.4f, 1.2f * MoveController.Instance.CameraRigScale);
                    }
                    // The keyboard prefab is instantiated and deactivated at once, so it exists in
                    // the scene but stays hidden.
                    GameObject vpad = Resources.Load("JapaneseEnglishKeyboard") as GameObject;
                    if (vpad)
                    {
                        Instantiate(vpad).gameObject.SetActive(false);
                    }
                    //VRpadの大きさを変更する
                    PopupManager.Instance.SetWorldSpaceMenuScale(MoveController.Instance.CameraRigScale);

                    // The popup manager is set to follow the head with 1.2 as its first argument
                    // instead of the title UI's 1.4. It is configured only if it already carries a
                    // HeadFrontMove.
                    headFrontMove = PopupManager.Instance.GetComponent<HeadFrontMove>();
                    if (headFrontMove)
                    {
                        headFrontMove.SetMoveFront(MoveManager.Instance.HeadObj, 1.2f, 1.2f * MoveController.Instance.CameraRigScale);
                    }

                    //スカイボックスを無効化
                    if (DeviceTypeManager.Instance.Camera_)
                    {
                        DeviceTypeManager.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
                    }
                    if (MenuSingleton<CommonMenu>.Instance)
                    {
                        //コモンメニューの関数で戻るクリックを無効化
                        MenuSingleton<CommonMenu>.Instance.CanOpenAndCloseMenu = false;
                    }
                    //ポップアップの関数で戻るクリックを無効化
                    if (PopupManager.Instance)
                    {
                        PopupManager.Instance.CanOpenAndCloseMenu = false;
                    }
                    //タイトル画面でコントローラーの操作を禁止
                    MoveController.Instance.EnableControlStacker.Add("TitleSceneVR");
                }
                else
                {
                    //スカイボックスを無効化
                    if (DeviceTypeManager.Instance.Camera_)
                    {
                        DeviceTypeManager.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
                    }
                }
            }

            // Runs for every device type, after any world-space setup.
            MenuSingleton<TitleUi>.Instance.Initialize(this);


            // The Basic flow authenticates VRoid at once, while the Ticket flow defers this until
            // VersionCheck gets an OK result. Other flow types do neither here.
            if (AppConfig.flowType == AppConfig.FlowType.Basic)
            {
                if (AppConfig.VRoidEnabled)
                {
                    VRoidLoader.Instance.ExecuteAuthentication();		// Validate Access Token
                }
            }
            else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                // The canvas is re-enabled only by an OK response in VersionCheck; an error
                // response leaves it hidden.
                MenuSingleton<TitleUi>.Instance.SetCanvasEnabled(false);
                // The checker is not stored in a field; VersionCheck starts only when it invokes
                // this delegate.
                OSVersionChecker versionChecker = new OSVersionChecker(delegate { StartCoroutine(VersionCheck()); });
            }
        }

        /// <summary>
        /// Sends check_version with the client version. All handling happens in the callback, and
        /// the coroutine itself yields once and ends.
        /// </summary>
        IEnumerator VersionCheck()
        {
            var requestData = CheckVersionContainer.GetRequestData(Application.version);
            WebRequestManager.Instance.StartRequest("check_version", WebRequestManager.ReceiveType.Json, requestData, () => {
                var response = CheckVersionContainer.GetResponse(WebRequestManager.Instance.JsonText);
                // Advances the loading progress for both OK and error results.
                LoadManager.Instance.ProgressNext();
                if (response.__bas.result == "OK")
                {
                    DebugOutText.Instance.SetText("【AppVersion】\nクライアント:" + Application.version + "___サーバー:" + response.__dat.appVersion, 120);
                    // Each server URL is replaced only when the response holds a non-empty value;
                    // otherwise the current one stays.
                    if (!string.IsNullOrEmpty(response.__dat.assetBundleServerUrl))
                    {
                        AssetBundleManager.Instance.URL = response.__dat.assetBundleServerUrl;
                    }
                    if (!string.IsNullOrEmpty(response.__dat.webViewServerUrl))
                    {
                        WebviewControl.Instance.ServerURL = response.__dat.webViewServerUrl;
                    }

                    // Showing the maintenance popup does not stop processing. The version check,
                    // URL update and canvas enabling still run after it.
                    if (response.__bas.isMaintenance == 1)
                    {
                        // 「ただいまメンテナンス中です。」ポップアップ表示
                        string titleText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_2_1");
                        // Each maintenance date is cut to its first 16 characters before being
                        // formatted into the localized message.
                        string messageText = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_2_2"), response.__bas.maintenanceStartDate.Substring(0, 16), response.__bas.maintenanceEndDate.Substring(0, 16));
                        MenuSingleton<TitleUi>.Instance.OpenMaintenance(titleText, messageText);
                    }

                    // The strings are compared exactly, not as version numbers, so any difference
                    // triggers the update prompt, including an older server version.
                    if (Application.version != response.__dat.appVersion)
                    {
                        UnityEngine.Debug.LogWarning($"appVersion: {Application.version} != {response.__dat.appVersion}");

                        UrgeAppUpdate(response.__dat.appStoreUrl, response.__dat.appVersion);
                    }

                    if (!string.IsNullOrEmpty(response.__dat.resWebServerUrl))
                    {
                        WebRequestManager.SetResourceURL(response.__dat.resWebServerUrl);
                    }

                    // Reached on every OK response, even after the maintenance or update popup has
                    // opened.
                    MenuSingleton<TitleUi>.Instance.SetCanvasEnabled(true);

                    if (AppConfig.VRoidEnabled)
                    {
                        VRoidLoader.Instance.ExecuteAuthentication();       // Validate Access Token
                    }
                }
                else
                {
                    // On a non-OK result only the API error popup appears; the canvas stays
                    // disabled and no VRoid authentication runs.
                    ErrorPopup.CreateTypeAPI(response.__err.errMsg, response.__err.errCode);
                }
            });
            yield return null;
        }

        /// <summary>
        /// アップデートしてくださいポップアップ
        /// </summary>
        public void UrgeAppUpdate(string appStoreUrl, string _newVersion = null)
        {
            // A null version keeps the stored one. The retry after a failed download calls without
            // a version, so newVersion is left unchanged.
            if (_newVersion != null)
            {
                newVersion = _newVersion;
            }

            string messageConstText = "";
            // Life projects use one message key and all other projects use another.
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                messageConstText = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_1_1");
            }
            else
            {
                messageConstText = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_1_3"));
            }

            PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
            popup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                messageConstText,
                null,
                () => {
                    // Starts the download flow with the store URL passed to UrgeAppUpdate.
                    StartCoroutine(UpdateWindowsAPP(appStoreUrl));
                },
                true
                );
        }

        IEnumerator UpdateWindowsAPP(string downloadUrl)
        {
            // Takes the last four characters as the extension, e.g. a URL ending in Setup.EXE
            // gives .exe after ToLower.
            var downloadExtension = downloadUrl.Substring(downloadUrl.Length - 4).ToLower();
            // For any other ending the URL is opened externally and the app quits without
            // downloading.
            if (!(downloadExtension == ".zip" || downloadExtension == ".dmg" || downloadExtension == ".exe"))
            { // 更新ファイルがwindowsで起動できるファイルでない場合
                DeltaUtility.OpenUrl(downloadUrl);
                UnityEngine.Application.Quit();
                yield break;
            }

            // Set by the progress popup's cancel callback and polled by the wait loop below.
            bool cancel = false;
            PopupCommonProgress bar = (PopupCommonProgress)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_Progress",false,true);
            bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_titlescene_3_1"), null,
                () =>
                {
                    cancel = true;
                },
                true
                );

            // INSTALLERをDL
            UnityWebRequest www = UnityWebRequest.Get(downloadUrl);
            // Sends the request in a separate coroutine, so this one can poll it every frame.
            StartCoroutine(Download(www));

            // DL中に画面にdisplay
            while (!(www.isDone || www.isHttpError || www.isNetworkError || cancel))
            {
                yield return null;
                bar.progress = www.downloadProgress;
            }
            StopCoroutine(Download(www));

            // DL失敗時に
            if (www.isHttpError || www.isNetworkError || cancel)
            {
                // On error or cancel, the callback closes the progress bar and then reopens the
                // update prompt with the same URL and no version, letting the user retry.
                PopupCommonOk ok = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                ok.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_download_faild"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_error_download_app"),
                    () =>
                    {
                        bar.Close(() =>
                        {
                            UrgeAppUpdate(downloadUrl);
                        });
                    },
                    null,
                    true
                    );
                yield break;
            }

            // The progress popup is closed here only on success; on failure it is closed from the
            // error popup's callback.
            bar.Close();

            // INSTALLERを起動
            string installerPath = Application.temporaryCachePath + "/" + "setup" + downloadExtension;
            // Writes the whole downloaded body to "setup" plus the original extension in the
            // temporary cache, overwriting any earlier file, e.g. setup.exe.
            BinaryWriter bw = new BinaryWriter(new FileStream(installerPath, FileMode.Create, FileAccess.ReadWrite));
            bw.Write(www.downloadHandler.data);
            bw.Flush();
            bw.Close();

            // Launches the saved file directly by its path; the app then quits without waiting for
            // the process.
            Process myProcess = new Process();
            myProcess.StartInfo.FileName = installerPath;
            myProcess.Start();

            // DL後ゲーム終了
            UnityEngine.Application.Quit();
        }

        /// <summary>
        /// DL中の待機時間
        /// </summary>
        IEnumerator Download(UnityWebRequest www)
        {
            // Finishes when the request completes; UpdateWindowsAPP reads the state of www rather
            // than this coroutine.
            yield return www.SendWebRequest();
        }

        void Update()
        {
        }
        

    }
}
