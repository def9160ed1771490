/*
 * Drives video-player gimmicks and in-world web views for IW_BridgeGimmick. Video commands come
 * either as a packed byte payload (RecievVideoData) or from local calls; received and local-only
 * commands are applied by SetVideoGimmick on the object's IW_VideoController, while local calls
 * for players where NeedCast is true are passed to SendVideoData instead. Web views live in
 * webViewDictionary_, keyed by the MeshRenderer they cover; RegistWebViewer creates each
 * controller lazily and hooks its progress, click and input-focus events. lastClick_, set on
 * click, decides which web view gets keyboard input, and OpenByWebView picks, per project, between
 * a purchase overlay, the external browser and a full-screen web view.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.PostProcessing;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Common.Constant;
using VideoAction = IwSdk.Component.Gimmick.Gadget.IW_VideoPlayer.ControlType;
using Delta.Core.Utility;
using UnityEngine.Networking;
using UnityEngine.UI;
using Vuplex.WebView;
using Delta.Avatar;
using Delta.Device;
using Delta.Webview;
using Delta.Ui.GameMenu;
using Delta.VtClient.Gimmick;
using Delta.VtClient.Gimmick.VideoPlayerAction;
using Delta.Ui;
using static Delta.Core.Utility.URLWithVideo;

namespace Delta.VtClient.Gimmick
{
    /// <summary>
    /// さまざまなギミックアクションの情報を送受信する
    /// </summary>
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// 受け取ったビデオデータを入力して、ビデオをギミックする。
        /// </summary>
        /// <param name="obj">IW_GimmickSynchronizeの情報</param>
        /// <param name="data">hostから受け取ったデータ</param>
        public void RecievVideoData(IW_GimmickSynchronize obj, byte[] data)
        {

            // The first byte is a flag; when it is false the whole payload is ignored and nothing
            // changes.
            if (MrsGen.get_bool(data, 0))
            {
                // Fixed layout after the flag byte: control i32 at 1, time f64 at 5 (8 bytes,
                // ending at 13), play index i32 at 13, action attribute i32 at 17, trigger i32 at
                // 21, and a u64 UUID at 25 naming the synchronize object whose action supplies the
                // clip.
                int control = MrsGen.get_i32(data, 1);
                double time = MrsGen.get_f64(data, (1 * 4 + 1));
                int playidx = MrsGen.get_i32(data, (3 * 4 + 1));
                int gattr = MrsGen.get_i32(data, (4 * 4 + 1));
                int gtri = MrsGen.get_i32(data, (5 * 4 + 1));
                var syem = IW_GimmickSynchronize.GetSynchronizeByUUID(MrsGen.get_u64(data, (6 * 4 + 1)));

                // The clip stays null unless the UUID resolves to a gimmick whose action at
                // (gattr, gtri) is a video-player control; a null clip makes SetVideoGimmick play
                // by index instead of by file.
                VideoClip clip = null;
                var gimmick = syem == null ? null : syem.GetComponent<IW_GimmickBase>();
                if (gimmick != null)
                {
                    var act = gimmick.GetGimmickAction(gattr, gtri);
                    var vpc = act as IW_GimmickAction_VideoPlayerControl;
                    if (vpc != null)
                    {
                        clip = vpc.PlayVideoClip;
                    }
                }

                // Marks the player as operated before the command is applied; objects without an
                // IW_VideoPlayer skip this step.
                if (obj.gameObject.TryGetComponent<IW_VideoPlayer>(out var vp) == true)
                {
                    vp.IsOperated = true;
                }

                SetVideoGimmick(obj.gameObject.GetComponent<IW_VideoPlayer>(), (VideoAction)(control), time, playidx, clip);
            }
        }

        /// <summary>
        /// ビデオを再生する。
        /// </summary>
        /// <param name="player_">IW_VideoPlayer</param>
        /// <param name="setType_"></param>
        /// <param name="time_"></param>
        /// <param name="playIdx_"></param>
        /// <param name="clip"></param>
        public void SetVideoGimmick(IW_VideoPlayer player_, VideoAction setType_, double time_, int playIdx_, VideoClip clip)
        {
            // Commands that arrive before the player is set up are dropped, not queued.
            if(player_.IsSetupPlayer == false){
                return;
            }
        
            var vc = player_.gameObject;
            if (vc != null)
            {
                var vc_1 = vc.GetComponent<IW_VideoController>();
                if (vc_1 != null)
                {
                    // A paused controller gets start position 0 and any other gets time_, so a
                    // resume from pause does not jump to the sender's time.
                    vc_1.SetStartPlayPos(vc_1.IsPause ? 0 : time_);
                    switch (setType_)
                    {
                        case VideoAction.Play:
                            // A paused player just resumes; the clip and index arguments are
                            // ignored in that case.
                            if (vc_1.IsPause == true)
                            {
                                vc_1.Play();
                                return;
                            }
                            if (clip != null)
                            {
                                // The clip is played from a local buffer copy found by its
                                // original path and the character UUID; if no local path exists,
                                // the play request is dropped.
                                var localPath = IW_WorldBuffer.GetLocalBufferPath(clip.originalPath, SingletonMonoBehaviour<IW_Bridge>.getInstance.CharacterUUID, true);
                                if (string.IsNullOrEmpty(localPath))
                                {
                                    return;
                                }
                                if (vc_1 != null)
                                {
                                    vc_1.SetStartPlayPos(time_);
                                    vc_1.Play(localPath);
                                }
                            }
                            else
                            {
                                // Asking again for the index that is already playing does nothing
                                // unless isPlaySame allows restarting it.
                                if ((player_.CurrentPlayIndex == playIdx_) && (player_.isPlaySame == false))
                                {
                                    return;
                                }
                                vc_1.Play(playIdx_);
                            }
                            break;
                        case VideoAction.Stop:
                            // Stop also resets the start position to 0, so the next Play starts
                            // from the beginning.
                            vc_1.SetStartPlayPos(0);
                            vc_1.Stop();
                            break;
                        case VideoAction.Pause:
                            vc_1.Pause();
                            break;
                        case VideoAction.Prev:
                            // Prev and Next only act while no URL is playing; otherwise they are
                            // ignored.
                            if (vc_1.IsAnyUrlPlay == false)
                            {
                                // With no current index (below 0), the target is taken from
                                // SelectVideoIdx using playIdx_ - 1 and played directly; otherwise
                                // the controller steps back from its own position.
                                if (player_.CurrentPlayIndex < 0)
                                {
                                    playIdx_ = vc_1.SelectVideoIdx(playIdx_, playIdx_ - 1);
                                    vc_1.Play(playIdx_);
                                }
                                else
                                {
                                    vc_1.Prev();
                                }
                            }

                            break;
                        case VideoAction.Next:
                            if (vc_1.IsAnyUrlPlay == false)
                            {
                                // Mirrors Prev: with no current index, SelectVideoIdx is asked for
                                // playIdx_ + 1 and that index is played.
                                if (player_.CurrentPlayIndex < 0)
                                {
                                    playIdx_ = vc_1.SelectVideoIdx(playIdx_, playIdx_ + 1);
                                    vc_1.Play(playIdx_);
                                }
                                else
                                {
                                    vc_1.Next();
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// ビデオ再生の開始。
        /// </summary>
        /// <param name="player">指定のビデオプレイヤー</param>
        /// <param name="playIdx">再生するビデオのインデックス</param>
        public void StartPlayVideo(IW_VideoPlayer player, int playIdx)
        {
            if (player == null)
            {
                return;
            }

            // When NeedCast is false, playback starts here at time 0 and nothing is sent.
            if (!NeedCast(player))
            {
                // ソロ用
                SetVideoGimmick(player, VideoAction.Play, 0, playIdx, null);
                return;
            }

            var syem = GetGimmickSynchronize(player.gameObject);
            if (syem == null)
            {
                return;
            }

            // Casting requires a synchronize object, a trigger at index 0 and a video-player
            // control action under that trigger; if any is missing the call is dropped silently.
            IW_GimmickTriggerCluster trg = player.GetGimmickTrigger(0);
            if (trg == null)
            {
                return;
            }

            var vpc = trg.GetComponentInChildren<IW_GimmickAction_VideoPlayerControl>();
            if (vpc == null)
            {
                return;
            }

            // Data is sent only when CheckNotOperate passes for the synchronize object, and the
            // Multi cast type is passed on as a flag.
            if (CheckNotOperate(syem))
            {
                SendVideoData(player, VideoAction.Play, vpc, player.CastType == IW_CastType.Multi);
            }
        }

        /// <summary>
        /// gmkの状態をオブジェクトに反映する。
        /// </summary>
        /// <param name="sync"></param>
        /// <param name="gmk"></param>
        /// <param name="type"></param>
        private void SyncVideoToDataOnlySend(IW_GimmickSynchronize sync, IW_VideoPlayer gmk, VideoAction type)
        {
            // VideoAction.None and missing arguments are ignored.
            if (sync == null || gmk == null || type == VideoAction.None)
            {
                return;
            }

            // For local-only players a negative current index is replaced by 0, so Play, Prev and
            // Next still get a valid starting index.
            if (!NeedCast(gmk))
            {
                // ソロ用
                SetVideoGimmick(gmk, type, 0, gmk.CurrentPlayIndex < 0 ? 0 : gmk.CurrentPlayIndex, null);
                return;
            }

            // Unlike StartPlayVideo, no control action is passed, so any clip must come from the
            // receiving side.
            SendVideoData(gmk, type, null, gmk.CastType == IW_CastType.Multi);
        }

        /// <summary>
        /// ビデオメッシュのテクスチャを復元する。
        /// </summary>
        /// <param name="player"></param>
        public void RestoreVideoMeshTexture(IW_VideoPlayer player)
        {
            // Does nothing when the object has no IW_VideoController; otherwise the controller
            // restores its own render texture.
            var vc = player.gameObject;
            if (vc != null)
            {
                var vc_1 = vc.GetComponent<IW_VideoController>();
                if (vc_1 != null)
                {
                    vc_1.BackupRestoreRenderTexture();
                }
            }
        }

        /// <summary>
        /// Webviewのページ読込プログレスイベント受取
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void WebView_ProgressCheck(object sender, ProgressChangedEventArgs eventArgs)
        {
            // On load start the matching prefab is fitted to its mesh again, because the mesh may
            // have moved or been scaled since registration.
            if (eventArgs.Type == ProgressChangeType.Started)
            {
                // Entries are matched by comparing each stored web view with the event sender; the
                // loop stops at the first match.
                foreach (var pair in webViewDictionary_)
                {
                    if (pair.Key == null || pair.Value == null || sender == null)
                    {
                        continue;
                    }

                    if (pair.Value.GetWebView() == sender)
                    {
                        //scaleを更新する
                        var wsca = pair.Key.transform.lossyScale;
                        // A uniform scale from the larger axis is used, e.g. a lossyScale of (4,
                        // 2) gives (4, 4, 1); RegistWebViewer's aspect scaling is overwritten
                        // here.
                        if (Mathf.Abs(wsca.x) > Mathf.Abs(wsca.y))
                        {
                            pair.Value.GetWebViewPrefab().transform.localScale = new Vector3(wsca.x, wsca.x, 1);
                        }
                        else
                        {
                            pair.Value.GetWebViewPrefab().transform.localScale = new Vector3(wsca.y, wsca.y, 1);
                        }

                        //transformを更新する
                        Vector3 position = pair.Key.transform.position + pair.Key.transform.rotation * new Vector3(0.0f, pair.Key.transform.lossyScale.y * 0.5f, 0.0f);
                        Quaternion rotation = pair.Key.transform.rotation * Quaternion.AngleAxis(180f, Vector3.up);
                        pair.Value.GetWebViewPrefab().transform.position = position;
                        pair.Value.GetWebViewPrefab().transform.rotation = rotation;

                        break;
                    }
                }

            }
            // Finished and Failed are treated alike: progress is stored and the display switches
            // between the web view and the mesh.
            if (eventArgs.Type == ProgressChangeType.Finished || eventArgs.Type == ProgressChangeType.Failed)
            {
                foreach (var pair in webViewDictionary_)
                {
                    if (pair.Value == null || sender == null)
                    {
                        continue;
                    }

                    if (pair.Value.GetWebView() == sender)
                    {
                        pair.Value.percent_ = eventArgs.Progress;
                        // Exactly one of the two is shown: a visible entry shows the web view and
                        // hides the mesh renderer, and a hidden one shows the mesh instead.
                        if (true == pair.Value.Visible)
                        {
                            pair.Value.GetWebViewPrefab().Visible = true;
                            pair.Value.refMesh_.enabled = false;
                        }
                        else
                        {
                            pair.Value.GetWebViewPrefab().Visible = false;
                            pair.Value.refMesh_.enabled = true;
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Webviewのクリックイベント受取。
        /// 押下されたメッシュを検出する関係で必要。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebView_Clicked(object sender, ClickedEventArgs e)
        {
            // Reset first so a click on an unregistered web view leaves no stale target for
            // keyboard input.
            lastClick_ = null;
            foreach (var pair in webViewDictionary_)
            {
                if (pair.Value == null || sender == null)
                {
                    continue;
                }
                // Clicks come from the prefab, so this compares the prefab with the sender, not
                // the inner web view as the progress handler does.
                if (pair.Value.GetWebViewPrefab() == sender)
                {
                    lastClick_ = pair.Value;
                    break;
                }
            }
        }

        /// <summary>
        /// Webviewを操作可能にする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void FocusedInputFieldChanged(object sender, FocusedInputFieldChangedEventArgs eventArgs)
        {
            Debug.Log(string.Format("[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] type: {0}", eventArgs.Type));
            if (eventArgs.Type == FocusedInputFieldType.Focused)
            {
                Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] Focus on input.");
                // Device values at or above Mobile, when not in 3D UI, use the on-screen input
                // panel wired to the three key callbacks; every other case uses the VR input.
                if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device >= DeviceTypeManager.Device.Mobile && !SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
                {
                    // The panel opens only if the input object has a NodeWebViewInput child and a
                    // web view was clicked; otherwise focus is ignored.
                    if (SingletonMonoBehaviour<WebviewControl>.Instance.inputObject.GetComponentInChildren<NodeWebViewInput>() != null && lastClick_ != null)
                    {
                        SingletonMonoBehaviour<WebviewControl>.Instance.OpenInput(lastClick_.VuplexWebviewController, InputAction, BackSpaceAction, DeleteAction);
                    }
                }
                else
                {
                    // lastClick_ is checked here, as in the mobile branch above.
                    if (lastClick_ != null)
                    {
                        SingletonMonoBehaviour<WebviewControl>.Instance.OpenVRInput(lastClick_.VuplexWebviewController);
                    }
                }
            }
            else
            {
                Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.FocusedInputFieldChanged] Focus not on input.");
                // Losing focus closes the input for the last clicked web view; with no click
                // recorded nothing is closed.
                if (lastClick_ != null)
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.CloseInput(lastClick_.VuplexWebviewController);
                }
            }
        }

        /// <summary>
        /// Webviewを追加。
        /// </summary>
        /// <param name="url"></param>
        /// <param name="mesh"></param>
        /// <returns></returns>
        private PairWebView RegistWebViewer(string url, MeshRenderer mesh, IW_WebPageDisplay display)
        {
            if (mesh == null)
            {
                return null;
            }

            // Only meshes already registered as keys are accepted; this method fills in an entry
            // but never adds one, and returns null for unknown meshes.
            if (webViewDictionary_.ContainsKey(mesh) == false)
            {
                return null;
            }

            var webview = webViewDictionary_[mesh];
            // Mesh and display references are updated on every call, even when the controller
            // already exists.
            webview.refMesh_ = mesh;
            webview.refDisplay_ = display;

            // The controller and its event hooks are created once per entry; later calls reuse it
            // and skip the scaling below.
            if (webview.VuplexWebviewController == null)
            {

                webview.VuplexWebviewController = new VuplexWebviewController();

                // Event handlers are attached in the load callback, once the prefab and its
                // WebView exist.
                webview.VuplexWebviewController.LoadObjectWebView(url, (loaded) =>
                {
                    var prefab = loaded as BaseWebViewPrefab;
                    Debug.Log("[IW_BridgeGimmickAction_WebPageDisplay.OpenWebviewFullScreen] On Vuplex Canvas Webview Initialized.");

                    prefab.WebView.LoadProgressChanged += WebView_ProgressCheck;
                    prefab.WebView.FocusedInputFieldChanged += FocusedInputFieldChanged;

                    prefab.Clicked += WebView_Clicked;
                }, null, null);

                //scaleを更新する
                Vector2 vscale = new Vector2(mesh.transform.lossyScale.x, mesh.transform.lossyScale.y);
                Vector2 prefabScale = Vector2.one;
                // The prefab keeps the mesh's aspect ratio with the longer side at 1; e.g. mesh
                // scale (4, 2) gives (1, 0.5, 1). A zero-size mesh keeps (1, 1).
                if (vscale.magnitude > 0f)
                {
                    if (Mathf.Abs(vscale.x) > Mathf.Abs(vscale.y))
                    {
                        //x > y
                        prefabScale.y = vscale.y / vscale.x;
                    }
                    else
                    {
                        //x < y
                        prefabScale.x = vscale.x / vscale.y;
                    }
                }
                webview.VuplexWebviewController.VuplexWebviewPrefab.transform.localScale = new Vector3(prefabScale.x, prefabScale.y, 1);
            }

            return webview;
        }

        /// <summary>
        /// Webviewの操作対象の位置と回転、サイズを調整する。
        /// </summary>
        /// <param name="makeWebView"></param>
        /// <param name="mesh"></param>
        /// <param name="scaleRate"></param>
        private void AdjustWebviewTransform(BaseWebViewPrefab makeWebView, MeshRenderer mesh, float scaleRate)
        {
            // Only the width is scaled by scaleRate in the offset; the vertical offset uses the
            // unscaled height. E.g. lossyScale (1, 0.5, 1) with rate 2 gives offset (1, 0.25) in
            // mesh space and localScale (2, 1, 2).
            var meshScale = mesh.transform.lossyScale * scaleRate;
            Vector3 offset = mesh.transform.rotation * new Vector3(meshScale.x * 0.5f, mesh.transform.lossyScale.y * 0.5f, 0.0f);
            makeWebView.transform.position = mesh.transform.position + offset;

            makeWebView.transform.rotation = mesh.transform.rotation * Quaternion.AngleAxis(180f, Vector3.up);
            makeWebView.transform.localScale = mesh.transform.lossyScale * scaleRate;
        }

        /// <summary>
        /// 入力。
        /// </summary>
        /// <param name="inputed"></param>
        private void InputAction(string inputed)
        {
            // Each character is sent as its own key event, in order; input is dropped when no web
            // view was clicked.
            if (lastClick_ != null)
            {
                foreach (Char c in inputed)
                {
                    lastClick_.GetWebView().HandleKeyboardInput(c.ToString());
                }
            }
        }

        /// <summary>
        /// バックスペース入力。
        /// </summary>
        private void BackSpaceAction()
        {
            if (lastClick_ != null && lastClick_.GetWebView() != null)
            {
                // The key name string is passed as-is to the web view's keyboard handler.
                lastClick_.GetWebView().HandleKeyboardInput("Backspace");
            }
        }

        /// <summary>
        /// デリート入力。
        /// </summary>
        private void DeleteAction()
        {
            if (lastClick_ != null && lastClick_.GetWebView() != null)
            {
                lastClick_.GetWebView().HandleKeyboardInput("Delete");
            }
        }

        /// <summary>
        /// Webディスプレイを表示。
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isDisp"></param>
        /// <param name="display"></param>
        /// <param name="assign"></param>
        private void OpenByWebView(string url, bool isDisp, IW_WebPageDisplay display = null, int assign = 0)
        {
            // Only Pike-project URLs that contain the marker string take the purchase-overlay
            // path; in either photo camera mode the request is dropped.
            if (AppConfig.projectId == AppConfig.ProjectId.Pike && url.Contains("booth.pm") == true)
            {
                if (CameraModeManager.CurrentCameraMode == CameraMode.Photo || CameraModeManager.CurrentCameraMode == CameraMode.CaldatraPhoto)
                {
                    return;
                }

                if (isDisp)
                {
                    // The overlay takes two callbacks: one runs on close and undoes the mask, the
                    // control lock and the buy animation set below; the other receives a
                    // comma-separated list of purchased ids.
                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_PikeBooth(url,
                        () =>
                        {
                            // close時に配置戻しと、表示物削除
                            display?.SetCurrentDisplay(false, assign);
                            SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(false);
                            MoveController.Instance.EnableControlStacker.Remove("NodeTextChatInput");
                            UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.BuyItemParam, false);
                        },
                        (s) =>
                        {
                            // 購入されたアイテムを履歴に追加
                            bool added = false;
                            string[] ids = s.Split(',');
                            // Scans from the end; an entry that throws while parsing or indexing
                            // counts as 0 and is skipped, and the scan stops at the first nonzero
                            // id, so at most one item is added per callback.
                            for (int i = s.Length - 1; i >= 0; i--)
                            {
                                int id;
                                try
                                {
                                    id = int.Parse(ids[i]);
                                }
                                catch (Exception)
                                {
                                    id = 0;
                                }
                                if (id != 0)
                                {
                                    MenuPurchaseHistory.instance.AddItem(id);
                                    added = true;
                                    break;
                                }
                            }
                            // The history is refreshed even when no id was added.
                            StartCoroutine(MenuPurchaseHistory.instance.GetAllItemsInfo());
                            if (added)
                            {
                                // After a purchase the hand pose is cleared, the buy animation
                                // starts and, if an object named Effect_after_Buying exists, its
                                // trigger actions run.
                                DestroyPikeBook();
                                UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.HandParam, false);
                                UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.BuyItemParam, true);
                                var effect = GameObject.Find("Effect_after_Buying");
                                if (effect != null)
                                {
                                    var trigger = effect.GetComponent<IW_Trigger>();
                                    var actions = effect.GetComponentsInChildren<IW_GimmickActionCluster>();
                                    ExecuteTriggerEntry(trigger, actions);
                                }
                            }
                        });
                    // Masks the screen and adds a lock entry to the control stacker; every close
                    // path removes the same entry.
                    SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(true);
                    MoveController.Instance.EnableControlStacker.Add("NodeTextChatInput");
                }
                else
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                    SingletonMonoBehaviour<WebviewControl>.Instance.SetMask(false);
                    MoveController.Instance.EnableControlStacker.Remove("NodeTextChatInput");
                    UserInfoManager.Instance.SetAnimationParameterSync(MoveManager.Instance.BuyItemParam, false);
                }
            }
            else if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                if (isDisp)
                {
                    bool isBrowsr = false;
                    bool isWebPage = false;
                    // ul is a lowercase copy taken before any prefix is stripped, and both tag
                    // checks and the URL-list checks below use it.
                    url = url.TrimStart();

                    string ul = url.ToLower();
                    // IndexOf equal to 0 means the URL starts with the tag; the tag is cut from
                    // url, which keeps its original case.
                    if (ul.IndexOf(TAG_BROWSER) == 0)
                    {
                        isBrowsr = true;
                        url = url.Substring(TAG_BROWSER.Length);
                    }

                    if (ul.IndexOf(TAG_WEBVIEW) == 0)
                    {
                        isWebPage = true;
                        url = url.Substring(TAG_WEBVIEW.Length);
                    }

                    // Only iOS honours the tags and the URL lists; other devices always open the
                    // in-app full-screen web view, though the tag has still been stripped from
                    // url.
                    if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.RequestDevice == DeviceTypeManager.RequestDeviceType.Ios)
                    {
                        if (isWebPage == false)
                        {
                            if (isBrowsr == false)
                            {
                                // urls1 entries match as substrings of the lowercased URL, while
                                // urls2 entries must equal it exactly, ignoring case.
                                foreach (var ua in urls1)
                                {
                                    if (ul.IndexOf(ua) >= 0)
                                    {
                                        isBrowsr = true;
                                        break;
                                    }

                                }
                            }
                            if (isBrowsr == false)
                            {
                                foreach (var ua in urls2)
                                {
                                    if (ua.ToLower() == ul)
                                    {
                                        isBrowsr = true;
                                        break;
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        isBrowsr = false;
                        isWebPage = false;
                    }

                    // The browser route hands the URL to the OS through Application.OpenURL,
                    // leaving the app's web view closed.
                    if (isBrowsr)
                    {
                        Application.OpenURL(url);
                    }
                    else
                    {
                        SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url);
                    }
                }
                else
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                }
            }
            else
            {
                // Any other project simply opens or closes the full-screen web view.
                if (isDisp)
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url);
                }
                else
                {
                    SingletonMonoBehaviour<WebviewControl>.Instance.Close();
                }
            }
        }
    }
}
