/**
* @file   IW_BridgeGimmick.cs
* @brief  IwSdk橋渡し処理 (3Lite用)
*/

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common.Constant;

using UnityEngine.Networking;
using Delta.Core.Utility;
using Delta.Core;
using Delta.Device;
using Delta.Webview;
using Delta.Ui.Title;
using Delta.Avatar;
using Delta.Ui.GameMenu;
using Vuplex.WebView;
using static Delta.Core.Utility.AppConfig;
using Delta.Network.RealTime;
using Delta.Ui.World;
using Delta.Ui.Common;
using IwSdk.Component.RideOn;

using Delta.Network;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {

        /// <summary>
        /// WebPageDisplay
        /// </summary>
        private void SetWebPageDisplay(GameObject obj, bool isDisp, int assign, bool isViewer, bool isLocal)
        {
            // Nothing happens unless the object carries an IW_WebPageDisplay. Local actions and
            // received sync messages both come through here; RecieveWebViewDisplay calls it with
            // isLocal set to false.
            if (obj != null && obj.TryGetComponent<IW_WebPageDisplay>(out var display))
            {
                // When isViewer is true, the page opens as a full-screen webview overlay or in the
                // OS browser. When it is false, the page is rendered onto the display's meshes in
                // the world (the else branch below).
                if (isViewer)
                {
                    string targetURL = "";
                    // GetURL fills targetURL for the given assign index. When it returns false,
                    // the method leaves everything unchanged, including the display's recorded
                    // shown state and page.
                    if (display.GetURL(assign, ref targetURL))
                    {

                        // In the Pike project, a URL containing this shop host goes through a
                        // purchase flow. That flow uses a masked webview with movement locked, and
                        // object IDs come back from the page.
                        if (AppConfig.projectId == AppConfig.ProjectId.Pike && targetURL.Contains("booth.pm"))
                        {
                            //撮影モード時でのwebviewの起動は管理者指定で出来なくする
                            if (CameraModeManager.CurrentCameraMode == CameraMode.Photo || CameraModeManager.CurrentCameraMode == CameraMode.CaldatraPhoto)
                            {
                                // Returning here skips SetCurrentDisplay at the end, so the
                                // display keeps its previous shown state and page.
                                return;
                            }

                            // Takes the last '/'-separated segment. For a URL such as
                            // ".../shop/abc" that is "abc"; a URL ending in '/' gives an empty
                            // string.
                            string[] split = targetURL.Split('/');
                            string shopName = split[split.Length - 1];

                            if (isDisp)
                            {
                                // Two callbacks are passed. The first runs when the webview closes
                                // and undoes the mask, the "WebPageDisplay" movement lock and the
                                // buy animation. The second receives a result string from the
                                // page.
                                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_PikeBooth(targetURL,
                                    () =>
                                    {
                                        display.SetCurrentDisplay(false, assign);
                                        SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(false);
                                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("WebPageDisplay");
                                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.BuyItemParam, false);
                                    }
                                , (string result) =>
                                {

                                    // The result is split on commas and scanned from the end. An
                                    // entry that fails int.Parse becomes 0 and is skipped. The
                                    // first non-zero ID found is added to the purchase history and
                                    // ends the scan. For example, with "12,abc" the scan reaches
                                    // "abc" first, which counts as 0, then records 12.
                                    bool hit = false;
                                    string[] objectIDs = result.Split(',');
                                    for (int i = result.Length - 1; i >= 0; --i)
                                    {
                                        int targetObjectID;
                                        try
                                        {
                                            targetObjectID = int.Parse(objectIDs[i]);
                                        }
                                        catch (Exception)
                                        {
                                            targetObjectID = 0;
                                        }

                                        if (targetObjectID != 0)
                                        {
                                            MenuPurchaseHistory.instance.AddItem(targetObjectID);

                                            hit = true;
                                            break;
                                        }

                                    }
                                    // The refresh of all purchased item info starts as a coroutine
                                    // whether or not an ID was recorded.
                                    StartCoroutine(MenuPurchaseHistory.instance.GetAllItemsInfo());
                                    if (hit)
                                    {
                                        // On a recorded purchase, the hand animation parameter is
                                        // turned off and the buy parameter on, both synced to
                                        // other users. Then the trigger and action clusters on the
                                        // effect object fire.
                                        DestroyPikeBook();
                                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.HandParam, false);
                                        SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.BuyItemParam, true);
                                        // GameObject.Find only finds active objects with this
                                        // exact name. If none exists, the effect is skipped
                                        // without error.
                                        GameObject effectObj = GameObject.Find("Effect_after_Buying");

                                        if (effectObj != null)
                                        {
                                            IW_Trigger trigger = effectObj.GetComponent<IW_Trigger>();
                                            IW_GimmickActionCluster[] clusters = effectObj.GetComponentsInChildren<IW_GimmickActionCluster>();
                                            ExecuteTriggerEntry(trigger, clusters);
                                        }
                                    }
                                }
                                , null
                                );

                                // The mask and the movement lock are added right after the webview
                                // opens. The "WebPageDisplay" key must match the Remove calls in
                                // the close callback and in the else branch, or movement would
                                // stay locked.
                                SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(true);
                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("WebPageDisplay");
                            }
                            else
                            {
                                // Closing by action repeats the cleanup of the close callback. The
                                // shown state is recorded by SetCurrentDisplay further down.
                                SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                                SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(false);
                                SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("WebPageDisplay");
                                SingletonMonoBehaviour<UserInfoManager>.Instance.SetAnimationParameterSync(SingletonMonoBehaviour<MoveManager>.Instance.BuyItemParam, false);
                            }
                        }
                       else if (AppConfig.projectId == AppConfig.ProjectId.Life) {

                            // In the Life project, a URL opens either in the OS browser through
                            // Application.OpenURL or in the in-app full webview.
                            if (isDisp)
                            {

                                bool Brows = false;
                                bool WebView = false;

                                //仕様無しURLは削除
                                targetURL = targetURL.TrimStart();

                                // Prefix and list checks use this lowercased copy, so they ignore
                                // case. targetURL keeps its original case and is what finally
                                // opens.
                                string lowText = targetURL.ToLower();

                                // A leading browser tag forces the OS browser, and the tag is cut
                                // from targetURL. For example, a tag followed by a link leaves
                                // just the link to open.
                                if (lowText.IndexOf(URLWithVideo.TAG_BROWSER) == 0)
                                {
                                    Brows = true;
                                    targetURL = targetURL.Substring(URLWithVideo.TAG_BROWSER.Length);
                                }

                                // A leading webview tag marks the URL for the in-app view and cuts
                                // the tag off. On iOS this skips both URL lists below.
                                if (lowText.IndexOf(URLWithVideo.TAG_WEBVIEW) == 0)
                                {
                                    WebView = true;
                                    targetURL = targetURL.Substring(URLWithVideo.TAG_WEBVIEW.Length);
                                }

                                // The tags and URL lists only matter on iOS. On any other device
                                // both flags are reset, so every URL opens in the in-app webview.
                                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice == DeviceTypeManager.RequestDeviceType.Ios)
                                {
                                    if (WebView == false)
                                    {
                                        if (Brows == false)
                                        {
                                            // urls1 entries match anywhere inside the lowercased
                                            // URL. One hit is enough to send the URL to the OS
                                            // browser.
                                            for (int i = 0; i < URLWithVideo.urls1.Length; i++)
                                            {
                                                if ((lowText.IndexOf(URLWithVideo.urls1[i])) >= 0)
                                                {
                                                    Brows = true;
                                                    break;
                                                }

                                            }
                                        }

                                        if (Brows == false)
                                        {

                                            // urls2 entries must equal the whole lowercased URL
                                            // after the entry is lowercased too. A partial match
                                            // does not count here.
                                            for (int i = 0; i < URLWithVideo.urls2.Length; i++)
                                            {
                                                int len = lowText.CompareTo(URLWithVideo.urls2[i]);

                                                if (URLWithVideo.urls2[i].ToLower() == lowText)
                                                {
                                                    Brows = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Brows = false;
                                    WebView = false;
                                }

                                // Brows hands the URL to the operating system, outside the app;
                                // otherwise it opens in the full-screen webview.
                                if (Brows)
                                {
                                    Application.OpenURL(targetURL);
                                }
                                else
                                {
                                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(targetURL);
                                }
                            }
                            else
                            {
                                // Hiding in the Life project just closes the webview; the browser
                                // path has nothing to close.
                                SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                            }
                        }
                        else
                        {
                            // Projects other than Pike and Life always use the full-screen
                            // webview, with no tag or list handling.
                            if (isDisp)
                            {
                                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(targetURL);
                            }
                            else
                            {
                                SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                            }
                        }
                        // Records the shown state and page for every viewer branch except the
                        // photo-mode return. Later Toggle, Next and Back operations read this
                        // state.
                        display.SetCurrentDisplay(isDisp, assign);
                    }
                }
                else
                {
                    // In-world display: each target mesh shows its own webview, tracked in
                    // webViewDictionary_ with the mesh as key.
                    string targetURL = "";
                    if (display.GetURL(assign, ref targetURL))
                    {
                        if (isDisp)
                        {
                            // RegistWebViewer supplies a webview for each target that has a mesh.
                            // Once one exists, the mesh renderer is disabled so the page takes its
                            // place. If it returns null, the mesh stays visible.
                            foreach (var target in display.GetDisplayTargetList())
                            {
                                if (target.displayMesh_ != null)
                                {
                                    PairWebView pairWebView = this.RegistWebViewer(targetURL, target.displayMesh_, display);
                                    if (pairWebView != null)
                                    {
                                        pairWebView.Visible = true;
                                        target.displayMesh_.enabled = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (var target in display.GetDisplayTargetList())
                            {
                                // Hiding only touches meshes that have an entry in
                                // webViewDictionary_. It restores the reference mesh's renderer so
                                // the object looks as it did before.
                                if (target.displayMesh_ != null && webViewDictionary_.ContainsKey(target.displayMesh_) == true)
                                {
                                    webViewDictionary_[target.displayMesh_].Visible = false;
                                    if (webViewDictionary_[target.displayMesh_].refMesh_ != null)
                                    {
                                        webViewDictionary_[target.displayMesh_].refMesh_.enabled = true;
                                    }

                                    // When a prefab exists, the method releases webview input,
                                    // destroys the view and clears its controller, so the next
                                    // show builds a new one. The dictionary entry itself is kept.
                                    if (webViewDictionary_[target.displayMesh_].GetWebViewPrefab() != null)
                                    {
                                        WebviewControl.Instance.CloseInput(webViewDictionary_[target.displayMesh_].VuplexWebviewController);
                                        webViewDictionary_[target.displayMesh_].Destroy();
                                        webViewDictionary_[target.displayMesh_].VuplexWebviewController = null;
                                    }
                                }
                            }
                        }
                        // Records the in-world shown state and page, just as the viewer path does.
                        display.SetCurrentDisplay(isDisp, assign);
                    }
                }
            }
        }

        /// <summary>
        /// WebPageDisplay送信
        /// </summary>
        private void SendWebViewDisplay(GameObject obj, bool isDisp, int assign, bool isViewer, bool isBroad)
        {
            // A null object is ignored. An object without a synchronize component only logs a
            // warning and sends nothing.
            if (obj != null)
            {
                IW_GimmickSynchronize gimmickSynchronize = GetGimmickSynchronize(obj);
                if (gimmickSynchronize)
                {
                    // Buffer layout: byte 0 marks the data as set, 1 is isDisp, 2 to 5 hold the
                    // 32-bit assign, and 6 is isViewer. RecieveWebViewDisplay reads the same
                    // offsets, so the two must change together.
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WebPageDisplay)];
                    data.set_bool(0, true);
                    data.set_bool(1, isDisp);
                    data.set_i32(2, assign);
                    data.set_bool(6, isViewer);
                    SendSynchronize(gimmickSynchronize, IW_GimmickActionType.WebPageDisplay, data, isBroad);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_WebPageDisplay : " + obj);
                }
            }
        }

        /// <summary>
        /// WebPageDisplay受信
        /// </summary>
        private void RecieveWebViewDisplay(IW_GimmickSynchronize obj, byte[] data)
        {
            // Data whose byte 0 flag is false is ignored. Otherwise the values are applied with
            // isLocal false.
            bool isSet = data.get_bool(0);
            if (isSet)
            {
                bool isDisp = data.get_bool(1);
                int assign = data.get_i32(2);
                bool isViewer = data.get_bool(6);
                SetWebPageDisplay(obj.gameObject, isDisp, assign, isViewer, false);
            }
        }

        /// <summary>
        /// Works out what an operation should do without showing anything. Through the ref outputs
        /// it returns whether to send, the visibility and the page. Only the zoom operations take
        /// effect here directly.
        /// </summary>
        private void WebPageOperation(IW_GimmickAction_WebPageDisplay rThis, IW_WebPageDisplay display, IW_GimmickAction_WebPageDisplay.Operation operation, int urlAssign,
            ref bool send, ref bool setDisp, ref int setPage)
        {
            bool disp = display.IsDisplayed();
            int assign = display.CurrentAssign();
            int max = display.MaxURLNum();

            // The outputs are reset first, so operations that do not set them report hidden, page
            // 0 and no send.
            setDisp = false;
            setPage = 0;

            send = false;
            switch (operation)
            {
                // Toggle flips visibility and keeps the current page.
                case IW_GimmickAction_WebPageDisplay.Operation.Toggle:
                    setDisp = !disp;
                    setPage = assign;
                    send = true;
                    break;

                // Assign shows the requested index. The index is not range-checked here.
                case IW_GimmickAction_WebPageDisplay.Operation.Assign:
                    setPage = urlAssign;
                    setDisp = true;
                    send = true;
                    break;

                case IW_GimmickAction_WebPageDisplay.Operation.Close:
                    setPage = assign;
                    setDisp = false;
                    send = true;
                    break;

                // Next wraps around: with max 3 and assign 2, setPage becomes 3, which is not
                // below 3, so it goes to 0. It only sends when the page is already shown.
                case IW_GimmickAction_WebPageDisplay.Operation.Next:
                    setDisp = disp;
                    setPage = assign + 1;
                    if (setPage >= max)
                    {
                        setPage = 0;
                    }
                    send = disp;
                    break;

                // Back wraps the other way: with max 3 and assign 0, setPage becomes -1 and then
                // 2. Like Next, it only sends while shown.
                case IW_GimmickAction_WebPageDisplay.Operation.Back:
                    setDisp = disp;
                    setPage = assign - 1;
                    if (setPage < 0)
                    {
                        setPage = max - 1;
                    }
                    send = disp;
                    break;

                // Zoom is applied locally and at once and is never synced. It only applies to
                // in-world displays, not viewer actions.
                case IW_GimmickAction_WebPageDisplay.Operation.ZoomIn:
                    if (!rThis.IsUseViewer())
                    {
                        ZoomWebPage(display, true);
                    }
                    send = false;
                    break;
                case IW_GimmickAction_WebPageDisplay.Operation.ZoomOut:
                    if (!rThis.IsUseViewer())
                    {
                        ZoomWebPage(display, false);
                    }
                    send = false;
                    break;
                // Viewer requires a viewer action whose first receiver has an IW_WebPageDisplay.
                // Otherwise the outputs keep their defaults and nothing is sent. The page comes
                // from the display passed in.
                case IW_GimmickAction_WebPageDisplay.Operation.Viewer:
                    if (rThis.IsUseViewer())
                    {
                        if (rThis.GetReceiver().Count > 0 && rThis.GetReceiver()[0] != null)
                        {
                            if (rThis.GetReceiver()[0].TryGetComponent<IW_WebPageDisplay>(out var dis))
                            {
                                setDisp = true;
                                setPage = display.CurrentAssign();
                                max = display.MaxURLNum();
                                send = true;
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Zooms the webview of every registered target mesh. A mesh with no webview yet, where
        /// GetWebView returns null, is skipped.
        /// </summary>
        private void ZoomWebPage(IW_WebPageDisplay display, bool isIn)
        {
            foreach (var target in display.GetDisplayTargetList())
            {
                if (target.displayMesh_ != null && webViewDictionary_.ContainsKey(target.displayMesh_) == true)
                {
                    IWebView iWebView = webViewDictionary_[target.displayMesh_].GetWebView();
                    if (iWebView != null)
                    {
                        if (isIn)
                        {
                            iWebView.ZoomIn();
                        }
                        else
                        {
                            iWebView.ZoomOut();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// WebVideoPlayer
        /// </summary>
        public List<IW_WebVideoPlayer> WebVideoPlayerList { get { return webVideoPlayerList_; } }


        /// <summary>
        /// The operation byte is cast to VideoOperation. A value that matches no case does nothing.
        /// Play, Pause and Stop record operationTime and then go to VideoSelector by MonitorName.
        /// </summary>
        private void SetWebVideoPlayer(GameObject obj, byte operation, double operationTime, double reloadTime, bool isLocal)
        {
            if (obj != null && obj.TryGetComponent<IW_WebVideoPlayer>(out var rThis))
            {
                Debug.Log("Synchro " + rThis.SynchroPlay);

                switch ((IW_GimmickAction_WebVideoPlayer.VideoOperation)operation)
                {
                    case IW_GimmickAction_WebVideoPlayer.VideoOperation.Play:
                        rThis.OnDemandOperateTime = operationTime;
                        Debug.Log("@todo ここでOnDemandの再生");
                        // The monitor's Enter flag is looked up and passed to OnPlay together with
                        // isLocal and the component's SynchroPlay setting.
                        bool enter = VideoSelector.PlayersEx[rThis.MonitorName].Enter;
                        VideoSelector.OnPlay(rThis.MonitorName, isLocal, enter, rThis.SynchroPlay);
                        break;
                    case IW_GimmickAction_WebVideoPlayer.VideoOperation.Pause:
                        rThis.OnDemandOperateTime = operationTime;
                        Debug.Log("@todo ここでOnDemandの再生停止");
                        VideoSelector.OnPause(rThis.MonitorName, isLocal);
                        break;
                    case IW_GimmickAction_WebVideoPlayer.VideoOperation.Stop:
                        rThis.OnDemandOperateTime = operationTime;
                        Debug.Log("@todo ここでOnDemandの再生終了");
                        VideoSelector.OnStop(rThis.MonitorName, isLocal);
                        break;
                    case IW_GimmickAction_WebVideoPlayer.VideoOperation.Reload:
                        // A reload time is only accepted if it is newer than the stored one. For
                        // example, with 10.0 stored, a message with 8.0 or 10.0 is ignored, so a
                        // late message cannot roll it back.
                        if (rThis.OnDemandURLReloadtTime < reloadTime)
                        {
                            rThis.OnDemandURLReloadtTime = reloadTime;
                            Debug.Log("@todo ここでOnDemandのURLを更新");
                        }
                        break;
                }
            }
        }

        private void SendWebVideoPlayer(GameObject obj, byte operation, double operationTime, double reloadTime, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize gimmickSynchronize = GetGimmickSynchronize(obj);
                if (gimmickSynchronize)
                {
                    // Buffer layout: byte 0 marks the data as set, 1 is the operation, 2 to 9 hold
                    // operationTime as a double, and 10 to 17 hold reloadTime. The size comes from
                    // the WebAVPlayer type.
                    byte[] data = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.WebAVPlayer)];
                    data.set_bool(0, true);
                    data.set_u8(1, operation);
                    data.set_f64(2, operationTime);
                    data.set_f64(10, reloadTime);
                    SendSynchronize(gimmickSynchronize, IW_GimmickActionType.WebAVPlayer, data, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_WebVideoPlayer : " + obj);
                }
            }
        }

        private void RecieveWebVideoPlayer(IW_GimmickSynchronize obj, byte[] data)
        {
            bool isSet = data.get_bool(0);
            if (isSet)
            {
                // Reads the same offsets that SendWebVideoPlayer writes, then applies the values
                // with isLocal false.
                byte operation = data.get_u8(1);
                double operationTime = data.get_f64(2);
                double reloadTime = data.get_f64(10);
                SetWebVideoPlayer(obj.gameObject, operation, operationTime, reloadTime, false);
            }
        }

        /// <summary>
        /// ローカル通知 アクティブセレクト呼び出し
        /// </summary>
        private void LocalNotify_ActiveSelect(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // Runs only when the action has a "CallActiveSelectCall" parameter. Its IntParams go
            // to each active receiver that has an IW_ActiveSelectCall; inactive or null receivers
            // are skipped.
            if (rThis.FindParameter("CallActiveSelectCall", out var par))
            {
                foreach (var snd in rThis.GetReceiver())
                {
                    if (snd != null && snd.activeSelf)
                    {
                        if (snd.TryGetComponent<IW_ActiveSelectCall>(out var select))
                        {
                            // Each receiver gets a new list, so no two receivers share one list
                            // object.
                            List<int> pars = new List<int>();
                            foreach (var par2 in par.IntParams)
                            {
                                pars.Add(par2);
                            }

                            select.InteractList(pars);
                        }

                    }
                }
            }
        }

        private void LocalNotify_InquiryPost(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // When cloud gaming in the Life project, the post popup is not opened; the method
            // calls TitleUi.Disabled and returns.
            if (IsCloudGaming &&  AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.Disabled();
                return;
            }

            var obj = rBase.gameObject;

            Debug.Log($"ポストギミック名 " + rThis.GetInquiryPostName());
            // Opens the post popup prefab from its resource path and finds PopupPost among its
            // children. It then initializes the popup with the post name set on the action.
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/QuestionPost", false, false).GetComponentInChildren<PopupPost>();
            popup.Initialize(rThis.GetInquiryPostName());
        }

        private void LocalNotify_Interphone(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            // Same cloud-gaming guard as the inquiry post: TitleUi.Disabled, and no intercom call.
            if (IsCloudGaming && AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                TitleUi.Disabled();
                return;
            }
            var obj = rBase.gameObject;

            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                Debug.Log($"インターフォンギミック名 " + rThis.GetInterphoneName());

                bool isHit = false;
                // Each intercom entry whose name equals the action's name is pushed. The loop does
                // not stop at the first match, so duplicate names push several entries. With no
                // match, an error is logged.
                for (int i = 0; i < SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData.Count; i++)
                {
                    if (SingletonMonoBehaviour<CallIntercomManager>.Instance.intercomData[i].intecomName == rThis.GetInterphoneName())
                    {
                        SingletonMonoBehaviour<CallIntercomManager>.Instance.PushCallIntercom(i);
                        isHit = true;

                    }
                }
                if (isHit == false)
                {
                    Debug.LogError("インターホン情報の取得失敗");
                    return;
                }
            }
            else
            {
                // Projects other than Life only get an error log.
                Debug.LogError("Lifeのみで機能");
            }
        }

        private void LocalNotify_RideOn(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            var obj = rBase.gameObject;
            {
                // For each active receiver with an IW_RideOnTarget, the avatar is parented to it
                // and the network is told local mode is on with the target's SerialId. With
                // several such receivers, each one re-parents in turn and the last wins.
                foreach (var snd in rThis.GetReceiver())
                {
                    if (snd != null && snd.activeSelf)
                    {
                        //ライドオンターゲット取得
                        if (snd.TryGetComponent<IW_RideOnTarget>(out var rideOnTarget))
                        {
                            {
                                // Skips receivers the avatar is already parented to, so repeating
                                // the ride on the same target sends nothing.
                                if (SingletonMonoBehaviour<MoveManager>.Instance.GetAvatarPosParentObj() != snd)
                                {
                                    //ライドオン対象をセット
                                    SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(snd, rideOnTarget.SerialId);
                                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SendLocalMode(SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, true, rideOnTarget.SerialId);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void LocalNotify_RideOff(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            {
                foreach (var snd in rThis.GetReceiver())
                {
                    if (snd != null && snd.activeSelf)
                    {
                        //ライドオンターゲット取得
                        if (snd.TryGetComponent<IW_RideOnTarget>(out var rideOnTarget))
                        {
                            // Only acts when the avatar has a parent. After the first matching
                            // receiver detaches it, the parent is null, so any later receivers are
                            // skipped and only one off message is sent.
                            if (SingletonMonoBehaviour<MoveManager>.Instance.GetAvatarPosParentObj() != null)
                            {
                                //ライドオン対象を解除
                                SingletonMonoBehaviour<MoveManager>.Instance.SetParentObject(null);
                                SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SendLocalMode(SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform, false, rideOnTarget.SerialId);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// ViewLayer comes from the named layer. The UI prefab is loaded on first use and cached in
        /// tmp_canvas.
        /// </summary>
        private void LocalNotify_View3D(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            Debug.Log("ENTER VIEW MODE");
            var target = rBase.gameObject;
            var dodai = rThis.GetView3DObjectList();
            ViewLayer = LayerMask.NameToLayer("Delta_AlwaysDisplay");
            if (tmp_canvas == null)
            {
                tmp_canvas = Resources.Load<GameObject>("Prefab/3DView/3DView");
            }

            // When view mode is already on, the method returns at once, before the base-object
            // logging below.
            if (ViewMode == false)
            {
                Debug.Log("ViewMode START");
                EnterViewMode(target, dodai);
            }
            else
            {
                return;
            }
            foreach (var item in dodai)
            {
                Debug.Log(" 土台オブジェクト " + item.name);
            }
        }

        /// <summary>
        /// ViewMode is set before the coroutine starts, so calls made while it waits for the avatar
        /// to stop are rejected.
        /// </summary>
        private void EnterViewMode(GameObject obj, GameObject[] dodai)
        {
            if (ViewMode == true)
            {
                return;
            }
            ViewMode = true;
            StartCoroutine(EnterViewModeAsync(obj, dodai));
        }
        /// <summary>
        /// Movement is locked under the "3DViewMode" key first. Then the coroutine waits frame by
        /// frame until the avatar is no longer jumping, falling or moving.
        /// </summary>
        private IEnumerator EnterViewModeAsync(GameObject obj, GameObject[] dodai)
        {
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("3DViewMode");
            while (SingletonMonoBehaviour<MoveManager>.Instance.IsJumping || SingletonMonoBehaviour<MoveManager>.Instance.IsFalling || SingletonMonoBehaviour<MoveManager>.Instance.IsMoving())
            {
                yield return null;
            }


            // The target and its base objects move to ViewLayer. The camera later renders only
            // that layer.
            obj.layer = ViewLayer;
            foreach (var item in dodai)
            {
                item.layer = ViewLayer;
            }


            // The list is rebuilt each time so ExitViewMode knows which objects to move back.
            targetObjects_.Clear();
            targetObjects_.Add(obj);
            targetObjects_.AddRange(dodai);




            // The culling mask and camera mode are saved for ExitViewMode. The new mask keeps only
            // ViewLayer: for layer 9 it is 1 << 9, which is 512, drawn over a solid color.
            lastCullingMask = SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask = 1 << ViewLayer;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.SolidColor;
            lastCameraMode = CameraModeManager.CurrentCameraMode;
            // The cast throws InvalidCastException if the active controller is not a
            // MoveControllerNonVR. The new camera mode is initialized on the target object.
            var move = (MoveControllerNonVR)SingletonMonoBehaviour<MoveController>.Instance;
            move.ChangeCameraMode(CameraMode.ViewProduct);
            move.cameraModeMgr.CurrentCameraModeInstance.Initialize(obj);

            // The main menu, its PileUp and the controller's objects are hidden. ExitViewMode
            // shows them again.
            MainMenu.Instance.gameObject.SetActive(false);
            MainMenu.Instance.PileUp.gameObject.SetActive(false);

            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(false);

            // A new UI instance is created on each entry and destroyed on exit. button1 exits,
            // button2 re-initializes the camera on the target, and the toggles set the background.
            // Gray is selected and applied at the start.
            canvas = Instantiate(tmp_canvas);
            var c = canvas.GetComponent<Ui3DView>();
            c.button1.AddAction(ExitViewMode);
            c.button2.AddAction(() => { move.cameraModeMgr.CurrentCameraModeInstance.Initialize(obj); });
            c.toggle1.AddAction(() => { setBG(Color.white); });
            c.toggle2.AddAction(() => { setBG(Color.black); });
            c.toggle3.AddAction(() => { setBG(Color.gray); });
            c.toggle3.SetOn();
            setBG(Color.gray);
            c.setZoomValue(0.5f);

        }



        /// <summary>
        /// Sets the color that the SolidColor clear fills in while view mode is on.
        /// </summary>
        private static void setBG(Color color)
        {
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.backgroundColor = color;
        }


        /// <summary>
        /// Public, so the UI exit button can call it. It does nothing unless view mode is on.
        /// </summary>
        public void ExitViewMode()
        {
            if (ViewMode == false)
            {
                return;
            }
            ViewMode = false;
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("3DViewMode");

            // Every stored object is put on the Default layer, whatever layer it had before entry.
            var l = LayerMask.NameToLayer("Default");
            foreach (var item in targetObjects_)
            {
                item.layer = l;
            }
            // The saved culling mask is restored, and the clear flags are set to Skybox.
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.cullingMask = lastCullingMask;
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.clearFlags = CameraClearFlags.Skybox;

            // GoBackGhost is called on the product camera mode before switching back to the saved
            // mode. The cast throws if the current mode is of another type.
            var move = (MoveControllerNonVR)SingletonMonoBehaviour<MoveController>.Instance;
            ((ViewProductCameraMode)move.cameraModeMgr.CurrentCameraModeInstance).GoBackGhost();
            move.ChangeCameraMode(lastCameraMode);
            MainMenu.Instance.gameObject.SetActive(true);
            MainMenu.Instance.PileUp.gameObject.SetActive(true);
            SingletonMonoBehaviour<MoveController>.Instance.SetActiveObject(true);

            // Destroys the UI instance made at entry; the next entry makes a new one.
            Destroy(canvas);
        }
    }
}
