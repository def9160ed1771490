/*
 * Runs the room's web video monitors: a coroutine fetches the server's monitor list, pairs each
 * entry with a scene video player of the same name, and stores per-monitor state in the static
 * PlayersEx map keyed by monitor id. The same coroutine then polls taps to open a full-size
 * screen, and it stops thumbnail clips that have finished. Play, pause and stop either act on the
 * local player or send a server request, and server broadcasts come back through ReceiveMessage
 * into the Sync handlers. CreatePlayer caps live players at MAX_PLAYS by evicting the one farthest
 * from the avatar, and PlayDelay opens, seeks and can wait for a shared start time. OnPlay only
 * queues a request, and the request runs when LateUpdate is called.
 */
using Delta.Avatar;
using Delta.Core.GameTime;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Ui.Common.Loading;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using RenderHeads.Media.AVProVideo;
using RenderHeads.Media.AVProVideo.Demos;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Video;
using UnityEngine.XR;

namespace Delta.Ui.World
{
    public class VideoSelector
    {

        /// <summary>
        /// Upper limit on entries that hold a created MediaPlayer at once. CreatePlayer enforces it
        /// and uses it to size its distance arrays.
        /// </summary>
        public const int MAX_PLAYS = 10;
        /// <summary>
        /// Number of seconds PlayCoroutine adds to the current game Unix time to build the
        /// sync_time it sends with a shared play request.
        /// </summary>
        public const long SYNC_DELAY = 3;   //同期する時間

        /// <summary>
        /// JSON shape read by OnReloadLocal through JsonUtility, so each field name must match its
        /// JSON key exactly.
        /// </summary>
        [Serializable]
        private class ReloadInfo
        {
            public string monitor_name = string.Empty;
            public int stream_type;
            public string windows_url = string.Empty;
            public string mac_url = string.Empty;
            public string ios_url = string.Empty;
            public string android_url = string.Empty;
        }
        /// <summary>
        /// Per-monitor state keyed by monitor id. main fills it from the server list and clears it
        /// when it starts and when it ends. Most handlers look the id up here first and log an
        /// error when it is missing.
        /// </summary>
        public static Dictionary<string, UMP_EX> PlayersEx = new Dictionary<string, UMP_EX>();
        public static GameObject vmp = null;
        /// <summary>
        /// Canvas prefab that FullScreen instantiates. It is loaded only after the monitor search
        /// in main has finished.
        /// </summary>
        public static GameObject tmpScreen;
        /// <summary>
        /// Loaded only on the Life project. FullScreen checks it for null before adding the change
        /// button.
        /// </summary>
        public static GameObject videoChangeButtonPreab = null;
        /// <summary>
        /// Button instance created each time full screen opens on the Life project, and destroyed
        /// and cleared again on close.
        /// </summary>
        public static GameObject videoChangeButton = null;

        /// <summary>
        /// Read by OnPlaySync to set looping on thumbnail-gimmick screens. Other screens loop
        /// regardless of this flag.
        /// </summary>
        private static bool isLoopByThumbnailGimmick = false;
        public static void SetVideoLoop(bool isLoop)
        {
            isLoopByThumbnailGimmick = isLoop;
        }

        /// <summary>
        /// Non-null while a full-size canvas is open. SetUMP, AdjustVolume and the tap loop in main
        /// branch on it, and FullScreen refuses to open a second one while it is set.
        /// </summary>
        public static GameObject fullsizeScreen = null;
        /// <summary>
        /// Monitor id whose player is on the full-size canvas. ExitFullScreen and OnReloadLocal use
        /// it to close the right one.
        /// </summary>
        private static string fullsizeScreenMonitor_ = null;

        /// <summary>
        /// Host object that main stores. OnPlayCore and OnPlayLocal start coroutines on it, so main
        /// must have run first.
        /// </summary>
        public static MonoBehaviour daemon;
        private static float _masterVolume;
        /// <summary>
        /// Setting this recomputes the volume of every player immediately through AdjustVolume.
        /// </summary>
        public static float MasterVolume
        {
            set
            {
                _masterVolume = value;
                AdjustVolume();
            }
            get
            {
                return _masterVolume;
            }
        }

        private static float _movieVolume;
        /// <summary>
        /// Setting this also calls AdjustVolume. While full screen is open it can change, and
        /// FullScreen saves it back to the mixer and app config when it closes.
        /// </summary>
        public static float MovieVolume
        {
            set
            {
                _movieVolume = value;
                AdjustVolume();
            }
            get
            {
                return _movieVolume;
            }
        }

        /// <summary>
        /// In full screen only the full-size player is audible and every other player is muted.
        /// Otherwise all players use movie times master volume.
        /// </summary>
        public static void AdjustVolume()
        {
            // Example: master 0.5 and movie 0.8 give every created player a volume of 0.4. In full
            // screen the same 0.4 goes only to the entry flagged FullScreen.
            if (fullsizeScreen == null)
            {
                float volume = MasterVolume;
                foreach (KeyValuePair<string, UMP_EX> p in PlayersEx)
                {
                    // Entries whose player has not been created yet are skipped.
                    if (p.Value.ump != null)
                    {
                        p.Value.ump.AudioVolume = MovieVolume * volume;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<string, UMP_EX> p in PlayersEx)
                {
                    if (p.Value.ump != null)
                    {
                        p.Value.ump.AudioVolume = p.Value.FullScreen ? (MovieVolume * MasterVolume) : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name without logging, unlike GetUMP.
        /// </summary>
        public static UMP_EX GetUMP_EX(string name)
        {
            if (!PlayersEx.ContainsKey(name))
            {
                return null;
            }
            return PlayersEx[name];
        }

        /// <summary>
        /// A null result can mean either an unknown monitor, which is logged, or a known monitor
        /// whose player has not been created.
        /// </summary>
        public static MediaPlayer GetUMP(string name)
        {
            UMP_EX umpex = GetUMP_EX(name);
            if (umpex == null)
            {
                Debug.LogError("GetUMP:Missing monitor:" + name);
                return null;
            }
            return umpex.ump;
        }


        /// <summary>
        /// Builds the common fields that each monitor request starts from: the joined room id, and
        /// an event id that comes from the ticket only in the ticket flow. Otherwise the event_id
        /// field is added with no value.
        /// </summary>
        private static BaseRequestData GetRequestData()
        {
            BaseRequestData base_request = new BaseRequestData();
            RoomInfo roomInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo;
            base_request.AddField("room_id", roomInfo.roomId.ToString());
            if (AppConfig.flowType == AppConfig.FlowType.Ticket)
            {
                EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
                base_request.AddField("event_id", eventTicketInfo.eventId.ToString());
            }
            else
            {
                base_request.AddField("event_id", "");
            }
            return base_request;
        }

        /// <summary>
        /// Coroutine that the host starts once per room. It sets up the monitors from the server
        /// list, then loops over taps until the screen object it found last is destroyed, and
        /// finally clears all state.
        /// </summary>
        public static IEnumerator main(MonoBehaviour _daemon)
        {
            bool searchEnd = false;
            GameObject sample = null;
            Transform screen = null;

            daemon = _daemon;
            // Clears the monitors left from an earlier run before new ones are registered.
            PlayersEx.Clear();

            // These go through the property setters, so AdjustVolume runs, but it touches nothing
            // because the map was just cleared.
            MasterVolume = IWAudioManager.Instance.GetMixerVolume(Delta.Sound.AudioType.MASTER);
            MovieVolume = IWAudioManager.Instance.GetMixerVolume(Delta.Sound.AudioType.MOVIE);
            Debug.Log("GET MasterVolume:" + _masterVolume);
            Debug.Log("GET MovieVolume:" + _movieVolume);

            // A 1x1 black texture shared by every screen as the frame shown when no video frame is
            // available. Point filtering keeps it a flat colour when it is stretched.
            Texture2D defaultTex = new Texture2D(1, 1);
            defaultTex.filterMode = FilterMode.Point;
            defaultTex.SetPixel(0, 0, Color.black);
            defaultTex.Apply();

            bool rt = false;
            // When the scene has no web video players, the monitor search is marked done and the
            // coroutine ends without calling the server.
            if (IW_BridgeGimmick.instance.WebVideoPlayerList.Count == 0)
            {
                rt = false;
            }
            else
            {
                rt = true;
            }

            if (!rt)
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = true;
                yield break;
            }

            IW_WebVideoPlayer obj = null;

            BaseRequestData base_request = GetRequestData();
            // The success callback runs later. It writes main's locals screen and sample, which
            // the code after the wait below reads.
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest("/monitor/list", WebRequestManager.ReceiveType.Json, base_request, delegate
            {
                GetMvMonitorListResponse response = MvMonitorListContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                if (response?.__dat?.list != null)
                {
                    foreach (RoomMvMonitorResource monitor in response.__dat.list)
                    {
                        obj = null;
                        // Takes the first non-null scene player whose MonitorName equals the
                        // server id. Server entries with no match are logged and skipped.
                        foreach (IW_WebVideoPlayer ob in IW_BridgeGimmick.instance.WebVideoPlayerList)
                        {
                            if (ob != null)
                            {
                                if (ob.MonitorName == monitor.monitorId)
                                {
                                    obj = ob;
                                    break;
                                }
                            }
                        }

                        if (obj == null)
                        {
                            Debug.Log("NOT FOUND:" + monitor.monitorId);
                            continue;
                        }
                        Debug.Log("FOUND:" + monitor.monitorId);
                        // Renames the player object to the monitor id. CreatePlayer later recovers
                        // the id from the name of a screen's parent.
                        obj.name = monitor.monitorId;

                        // Thumbnail gimmicks expose their mesh directly, while other players are
                        // expected to have a child named "Screen".
                        if (obj.GetComponent<IW_Thumbnail>() != null)
                        {
                            screen = obj.MonitorMesh.transform;
                        }
                        else
                        {
                            screen = obj.transform.Find("Screen");
                        }
                        if (screen == null)
                        {
                            Debug.Log("SCREEN NOT FOUND");
                            continue;
                        }
                        // sample ends up as the screen of the last monitor registered. The tap
                        // loop below runs only while that object exists.
                        sample = screen.gameObject;

                        if (obj.EnableChromaKey)
                        {
                            // Loads the chroma-key material and sets its key colour and two
                            // thresholds from the player before assigning it to the screen
                            // renderer.
                            Material cMat = Resources.Load<Material>("Material/mat_chromakey");
                            cMat.SetColor("_KeyColor", obj.ChromaKeyColor);
                            cMat.SetFloat("_NearDown", obj.ChromaKeyColorNearDown);
                            cMat.SetFloat("_NearTop", obj.ChromaKeyColorNearTop);
                            screen.GetComponent<MeshRenderer>().material = cMat;
                        }

                        UMP_EX umpex = new UMP_EX();
                        // A stream type of 0 means live. Any other value is on demand.
                        umpex.OnDemand = (monitor.streamType != 0) ? true : false;
                        umpex.RemotePause = false;
                        // Local starts true only for an on-demand monitor whose server status is
                        // 0.
                        umpex.Local = (monitor.status == 0) && (monitor.streamType != 0);
                        umpex.Length = 0;
                        // The Windows URL is used as the media path on every platform.
                        umpex.Path = monitor.windowsUrl;
                        // Reuses an ApplyToMesh that is already on the screen, so the component is
                        // not added twice.
                        if (screen.GetComponent<ApplyToMesh>() == null)
                        {
                            umpex.screen = screen.gameObject.AddComponent<ApplyToMesh>();
                            umpex.screen.DefaultTexture = defaultTex;
                        }
                        else
                        {
                            umpex.screen = screen.gameObject.GetComponent<ApplyToMesh>();
                            umpex.screen.DefaultTexture = defaultTex;
                        }

                        // A duplicate id is logged, and the later entry replaces the earlier one.
                        if (PlayersEx.ContainsKey(monitor.monitorId))
                        {
                            Debug.LogError(string.Format("VideoSelector(): Duplicate monitor ID. monitorId={0}", monitor.monitorId));
                        }
                        PlayersEx[monitor.monitorId] = umpex;
                    }
                }
                // Set inside the response callback. The coroutine polls it below. On error this
                // callback does not run, so the wait does not end.
                searchEnd = true;

                SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = true;
            }, ErrorHandling);

            // Checks once per frame for the flag set by the response callback.
            while (!searchEnd)
            {
                yield return null;
            }

            tmpScreen = Resources.Load<GameObject>("Video/VideoCanvas");

            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                videoChangeButtonPreab = Resources.Load<GameObject>("Video/VideoChangeButton");
            }

            // Runs while the screen object found last exists. A destroyed scene ends the loop and
            // clears the players.
            do
            {
                UMP_EX umpex_from_hits = null;
                while (sample != null)
                {
                    yield return null;

                    // A left-button press starts a possible tap.
                    if (Input.GetMouseButtonDown(0))
                    {
                        float downtime = Time.time;

                        // Yields until the button is released or 0.3 seconds pass, whichever comes
                        // first.
                        do
                        {
                            yield return null;
                        } while (!Input.GetMouseButtonUp(0) && (Time.time - downtime) < 0.3f);
                        // A press held past 0.3 seconds is treated as a hold and ignored. For
                        // example, a release after 0.2 seconds goes on to the raycast.
                        if (Time.time - downtime > 0.3f)
                        {
                            continue;
                        }
                        // UGUIで反応するものがあったら、そちらを優先する
                        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
                        pointerEventData.position = Input.mousePosition;
                        List<RaycastResult> results = new List<RaycastResult>();
                        EventSystem.current.RaycastAll(pointerEventData, results);
                        // Any UGUI hit under the pointer takes priority over a world-screen tap.
                        if (results.Count > 0)
                        {
                            continue;
                        }

                        // Casts from the device camera through the pointer and collects every
                        // collider on the ray, not only the nearest one.
                        RaycastHit[] hits = Physics.RaycastAll(SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.ScreenPointToRay(Input.mousePosition));
                        if (hits.Length > 0)
                        {
                            System.Array.Sort(hits, delegate (RaycastHit a, RaycastHit b)
                            {
                                // Sorts the hits from nearest to farthest. The comparer never
                                // returns 0.
                                return (a.distance > b.distance) ? 1 : -1;
                            });

                            int hitNum;
                            // Stops at the nearest hit that qualifies. If nothing qualifies,
                            // hitNum ends equal to hits.Length.
                            for (hitNum = 0; hitNum < hits.Length; hitNum++)
                            {
                                // Thumbnail gimmicks can be tapped only outside gimmick edit mode.
                                // Objects named "screen" can always be tapped.
                                if ((!SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode &&
                                        hits[hitNum].collider.GetComponent<IW_Thumbnail>() && hits[hitNum].collider.GetComponentInChildren<ApplyToMesh>()) ||  // 序盤
                                    hits[hitNum].collider.name.ToLower().Trim() == "screen")                                                                         // 終盤
                                {
                                    break;
                                }
                            }
                            if (hitNum < hits.Length)
                            {
                                Debug.Log("Ray HIT");
                                IW_WebVideoPlayer HitObj;
                                // A thumbnail keeps its player on the hit object itself. For other
                                // screens the player is searched for under the collider's parent.
                                if (hits[hitNum].collider.GetComponent<IW_Thumbnail>() && hits[hitNum].collider.GetComponentInChildren<ApplyToMesh>())
                                {
                                    HitObj = hits[hitNum].transform.GetComponent<IW_WebVideoPlayer>();
                                }
                                else
                                {
                                    HitObj = hits[hitNum].collider.transform.parent.GetComponentInChildren<IW_WebVideoPlayer>();
                                }

                                // Checks the nearest hit of all, not the qualifying one. A tap
                                // that first lands on a WebVideoPlayerMenu is left to that menu.
                                if (hits.First().collider.transform.parent.GetComponent<WebVideoPlayerMenu>())
                                {
                                    continue;
                                }

                                if (HitObj == null)
                                {
                                    continue;
                                }

                                // A monitor that is in the scene but missing from the server list
                                // shows an error popup and waits until it is closed.
                                if (!PlayersEx.ContainsKey(HitObj.MonitorName))
                                {
                                    yield return new WaitForSeconds(0.5f);
                                    bool close = false;
                                    PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", isBlackMask: true);
                                    popup.Initialize("エラー", "モニタ名「" + HitObj.MonitorName + "」は未定義です。", null, delegate
                                    {
                                        close = true;
                                    });
                                    while (!close)
                                    {
                                        yield return null;
                                    }
                                    continue;
                                }
                                // Set before the DisableFullScreen and playback checks. Any tap on
                                // a known monitor therefore keeps the outer loop running, even
                                // when full screen does not open.
                                umpex_from_hits = PlayersEx[HitObj.MonitorName];

                                if (HitObj.DisableFullScreen)
                                {
                                    continue;
                                }

                                // Full screen opens only while the clip is playing or paused.
                                if (umpex_from_hits?.screen != null && (umpex_from_hits.screen.Player == null ||
                                    (!umpex_from_hits.screen.Player.Control.IsPlaying() && !umpex_from_hits.screen.Player.Control.IsPaused())))
                                {
                                    continue;
                                }

                                // After full screen opens, break leaves the polling loop, and
                                // control moves to the wait loop below until the canvas is closed.
                                FullScreen(HitObj.MonitorName, true, HitObj.DisableProgressBar);
                                break;
                            }
                        }
                    }

                    // 動画の終了
                    foreach (KeyValuePair<string, UMP_EX> umpEx in PlayersEx)
                    {
                        if (umpEx.Value == null)
                        {
                            continue;
                        }
                        // Skips entries whose screen has no player bound, such as one that is
                        // stopped or shown on the full-size canvas.
                        if (umpEx.Value.screen.Player == null)
                        {
                            continue;
                        }

                        //サムネイルギミック以外のディスプレイの場合は動画をとめる処理を行わない
                        if (umpEx.Value.screen.transform.parent.GetComponent<IW_Thumbnail>() == null)
                        {
                            continue;
                        }

                        if (umpEx.Value.screen.Player.Control.IsFinished())
                        {
                            // Finds the key whose value is this entry. OnStop still ignores the
                            // monitor when its Enter flag is false.
                            OnStop(PlayersEx.FirstOrDefault(c => c.Value == umpEx.Value).Key, umpEx.Value.Local);
                        }
                    }
                }
                // Waits here while full screen is open.
                while (sample != null)
                {
                    yield return null;
                    if (fullsizeScreen == null)
                    {
                        break;
                    }
                }
                // If no screen was tapped during the pass, the selector ends.
                if (umpex_from_hits == null)
                {
                    break;
                }
                else
                {
                    umpex_from_hits = null;
                }
            } while (sample != null);

            // After this, each handler that checks PlayersEx logs a missing monitor until main
            // runs again.
            PlayersEx.Clear();

            // ロード画面残ってる場合にEXITする
            if (LoadManager.HasInstance && LoadManager.Instance.loadState != LoadManager.LoadState.Ready)
            {
                Debug.Log("EXIT Video Selector");
                yield break;
            }
            else
            {
                if (RoomInfoManager.HasInstance && RoomInfoManager.Instance.IsEnteredRoom)
                {
                    Debug.LogError("EXIT Video Selector");
                }
                else
                {
                    Debug.Log("EXIT Video Selector");
                }
                yield break;
            }
        }

        /// <summary>
        /// With full true this moves a monitor's player onto a new full-size canvas, mutes the
        /// others and locks movement. With full false it saves the movie volume, tears the canvas
        /// down and returns the player to its in-world screen.
        /// </summary>
        public static void FullScreen(string monitor, bool full, bool progressBar = true)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            Debug.Log("SWITCH Fullscreen");
            UMP_EX umpex = PlayersEx[monitor];
            MediaPlayer ump = umpex.ump;
            if (full)
            {
                // Opening is refused while a PDF is in full screen or the camera is in a photo
                // mode.
                if (IW_BridgeGimmick.instance.pdfFull_current.display != null)
                {
                    return;
                }
                var currentCameraMode = CameraModeManager.CurrentCameraMode;
                if (currentCameraMode == CameraMode.Photo || currentCameraMode == CameraMode.CaldatraPhoto)
                {
                    return;
                }

                // Opens full screen only when the in-world screen owns this player and no other
                // full screen is already open.
                if (umpex.Enter)
                {
                    if (ump == umpex.screen?.Player)
                    {
                        if (fullsizeScreen != null)
                        {
                            return;
                        }
                        // Detaches the in-world screen before SetUMP, which sends the player to
                        // the full-size canvas because fullsizeScreen is now set.
                        umpex.screen.Player = null;
                        fullsizeScreenMonitor_ = monitor;
                        // The canvas comes from tmpScreen, so main must have loaded that prefab
                        // before full screen can open.
                        fullsizeScreen = GameObject.Instantiate(tmpScreen);
                        SetUMP(umpex);
                        // The canvas's VideoScreen is told which monitor and mode it controls. The
                        // progress bar is shown only when progressBar is true.
                        VideoScreen obj = fullsizeScreen.GetComponentInChildren<VideoScreen>();
                        obj.monitor = monitor;
                        obj.local = umpex.Local;
                        obj.SetProgressBar(progressBar);
                        umpex.FullScreen = true;

                        // Every other player is muted from now on, because FullScreen is set on
                        // this entry.
                        AdjustVolume();

                        //a フルスクリーン以外移動不可
                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add("VideoSelector");

                        // 画面切り替えボタン
                        if (AppConfig.projectId == AppConfig.ProjectId.Life && videoChangeButtonPreab != null)
                        {
                            videoChangeButton = GameObject.Instantiate(videoChangeButtonPreab);
                            var button = videoChangeButton.transform.Find("SafeArea/CloseButton").GetComponent<Delta.Ui.Common.UiColliderCallbacker>();
                            if (button != null)
                            {
                                // The closure captures this monitor id, so the button always
                                // closes the monitor it was opened for.
                                button.Callback = () =>
                                {
                                    //背景とかの能動的な困難があるので、ビデオ側の方で操作しよう。
                                    FullScreen(monitor, false);
                                };
                            }
                        }

                        // 横長カメラのマスクを表示させる
                        SingletonMonoBehaviour<DeviceTypeManager>.Instance.CameraMaskReserve(true, 1 << LayerMask.NameToLayer("UI"));

                        //横長カメラモード時にその他アバターを1人呼んでくれて1人用の合成画像を作る
                        SingletonMonoBehaviour<OtherAvatarManager>.Instance.ForceAvatarValidNum = 1;
                    }
                }
            }
            else
            {
                // Saves the movie volume that was adjusted during full screen before closing.
                IWAudioManager.Instance.SetMixerVolume(Delta.Sound.AudioType.MOVIE, _movieVolume);
                // Stored as an integer percent with truncation: 0.756 becomes 75.
                AppConfig.Instance.SetSoundVolumeMovie((int)(_movieVolume * 100F));
                Debug.Log("UPDATE MovieVolume=" + _movieVolume);

                // 横長カメラのマスクを非表示にする
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.CameraMaskReserve(false);

                //横長カメラモード時にその他アバターを1人呼んでくれて1人用の合成画像を作る
                SingletonMonoBehaviour<OtherAvatarManager>.Instance.ForceAvatarValidNum = -1;

                // On the Life project, teardown runs only when a full screen exists, so calling
                // this twice does no harm there.
                if (AppConfig.projectId == AppConfig.ProjectId.Life)
                {
                    if (fullsizeScreen != null)
                    {
                        GameObject.Destroy(fullsizeScreen);

                        //フルスクリーン以外の移動制限解除
                        SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("VideoSelector");
                        
                        if(videoChangeButton != null)
                        {
                            GameObject.Destroy(videoChangeButton);
                            videoChangeButton = null;
                        }
                        fullsizeScreen = null;
                        SetUMP(umpex);
                    }
                }
                else
                {
                    GameObject.Destroy(fullsizeScreen);
                    fullsizeScreen = null;

                    //フルスクリーン以外の移動制限解除
                    SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Remove("VideoSelector");
                    
                    // fullsizeScreen is null at this point, so SetUMP binds the player back to the
                    // in-world screen.
                    SetUMP(umpex);
                }
                fullsizeScreenMonitor_ = null;
                umpex.FullScreen = false;

                // With no canvas open, every player goes back to movie volume times master volume.
                AdjustVolume();
            }
            // Runs on each call that gets past the early returns, including a full-screen request
            // whose entry fails the Enter or ownership checks.
            AppConfig.Instance.UpdateFrameRate(false);
        }

        /// <summary>
        /// Does nothing when no canvas is open or no monitor is recorded for it.
        /// </summary>
        public static void ExitFullScreen()
        {
            if (fullsizeScreen != null)
            {
                if (!String.IsNullOrEmpty(fullsizeScreenMonitor_))
                {
                    FullScreen(fullsizeScreenMonitor_, false);
                }
            }
        }

        /// <summary>
        /// Failures of the list request go to the default handling. main's success callback then
        /// does not run, so main keeps waiting.
        /// </summary>
        private static void ErrorHandling(int errCode, ErrorContainer container)
        {
            WebRequestManager.DefaultFailureHandling(errCode, container);
        }

        /// <summary>
        /// Routes the player to the full-size canvas when one is open, otherwise to the in-world
        /// screen.
        /// </summary>
        public static void SetUMP(UMP_EX umpex)
        {
            if (fullsizeScreen != null)
            {
                // Both the display and the media UI on the canvas point at the same player, so the
                // picture and the controls stay together.
                fullsizeScreen.GetComponentInChildren<DisplayUGUI>().Player = umpex.ump;
                fullsizeScreen.GetComponentInChildren<MediaPlayerUI>()._mediaPlayer = umpex.ump;
            }
            else
            {
                umpex.screen.Player = umpex.ump;
            }
        }

        /// <summary>
        /// Holds the arguments of OnPlayCore from the time OnPlay stores them until LateUpdate runs
        /// them.
        /// </summary>
        public class RequestPlayInfo
        {
            public string monitor;
            public bool isLocal;
            public bool force;
            public bool sync;

            public RequestPlayInfo(string monitor, bool isLocal, bool force, bool sync)
            {
                this.monitor = monitor;
                this.isLocal = isLocal;
                this.force = force;
                this.sync = sync;
            }
        }
        /// <summary>
        /// A single slot: a newer OnPlay overwrites a request that has not run yet.
        /// </summary>
        private static RequestPlayInfo requestPlayInfo_ = null;

        /// <summary>
        /// Shape of a server broadcast read by ReceiveMessage. Field names must match the JSON keys
        /// for JsonUtility.
        /// </summary>
        private class RECV_DATA
        {
            public int event_id;
            public ulong room_id;
            public string monitor_name = string.Empty;
            public int status;
            public double start_time;
            public float pause_time;
            public float length;
            public long sync_time;
        }
        /// <summary>
        /// Drops the current player and swaps in the new source. Playback does not restart here.
        /// </summary>
        public static void OnReloadLocal(string json)
        {
            ReloadInfo info = JsonUtility.FromJson<ReloadInfo>(json);
            if (!PlayersEx.ContainsKey(info.monitor_name))
            {
                Debug.LogError("MISSING MONITOR:" + info.monitor_name);
                return;
            }
            // Full screen is closed first, so the player is detached from the canvas before it is
            // removed.
            if (fullsizeScreen != null && fullsizeScreenMonitor_ == info.monitor_name)
            {
                FullScreen(info.monitor_name, false);
            }
            UMP_EX umpex = PlayersEx[info.monitor_name];
            // The Local flag and the screen binding are left as they are. Only the player, the
            // stream type, the length and the path change.
            umpex.removePlayer();
            umpex.OnDemand = (info.stream_type != 0) ? true : false;
            umpex.Length = 0;
            umpex.Path = info.windows_url;
        }

        /// <summary>
        /// Low-latency reloads are not handled. The call only logs an error.
        /// </summary>
        public static void OnReloadLowLatency(string json)
        {
            Debug.LogError("NOT SUPPORT");
        }

        /// <summary>
        /// diff moves the pause point relative to the current time. The result is clamped at 0.
        /// </summary>
        public static void OnPause(string monitor, bool isLocal, double diff = 0)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }
            MediaPlayer ump = umpex.ump;
            // Example: a current time of 12 with a diff of -15 gives -3, which is clamped to 0.
            double pos = ump.Control.GetCurrentTime();
            pos = pos + diff;
            if (pos < 0)
            {
                pos = 0;
            }
            // Stores the mode, so later stop and play calls on this entry use the same local or
            // remote path.
            umpex.Local = isLocal;
            if (isLocal)
            {
                OnPauseLocal(monitor, pos);
            }
            else
            {
                SendPause(monitor, pos);
                Debug.Log("ポーズコマンドを送りました:time=" + pos);
            }
        }

        /// <summary>
        /// Sends the pause time as a string and parses the reply. This method does not pause the
        /// local player.
        /// </summary>
        public static void SendPause(string monitor, double position)
        {
            BaseRequestData base_request = GetRequestData();
            base_request.AddField("monitor_name", monitor);
            {
                base_request.AddField("pause_time", position.ToString());
            }
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/pause",
                             WebRequestManager.ReceiveType.Json, base_request, delegate
                             {
                                 MvMonitorPauseContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                             });
        }

        /// <summary>
        /// action is called with the parsed reply from the success callback only.
        /// </summary>
        public static void GetStatus(string monitor, Action<GetMvMonitorStatusResponse> action)
        {
            BaseRequestData base_request = GetRequestData();
            base_request.AddField("monitor_name", monitor);
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/status",
                             WebRequestManager.ReceiveType.Json, base_request, delegate
                             {
                                 action(MvMonitorStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText));
                             });
        }

        /// <summary>
        /// Handles a status 2 broadcast. It pauses the player if one exists, and it sets
        /// RemotePause even when the monitor's Enter flag is false.
        /// </summary>
        public static void OnPauseSync(string monitor)
        {
            Debug.Log("ポーズコマンドを受け取りました");
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (umpex.ump != null)
            {
                umpex.ump.Control.Pause();
            }
            umpex.RemotePause = true;
            Debug.Log("ポーズしました");
        }

        /// <summary>
        /// Pauses the local player and stores the position, so that the next local play through
        /// OnPlayCore resumes there. Live monitors are ignored.
        /// </summary>
        public static void OnPauseLocal(string monitor, double time)
        {
            Debug.Log("ローカルポーズ");
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.OnDemand)
            {
                Debug.Log("オンデマンドでないので無視されました");
                return;
            }
            umpex.ump.Control.Pause();
            umpex.RemotePause = true;
            umpex.LocalPosition = time;
            Debug.Log("ポーズしました");
        }

        /// <summary>
        /// force skips the Enter check. Local mode plays straight away from LocalPosition, and
        /// remote mode asks the server to play.
        /// </summary>
        public static void OnPlayCore(string monitor, bool isLocal, bool force = false, bool sync = false)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!force)
            {
                if (!umpex.Enter)
                {
                    Debug.Log("エリア外なので無視");
                    return;
                }
            }
            umpex.Local = isLocal;
            if (isLocal)
            {
                // LocalPosition is the point stored by OnPauseLocal, or 0 after a local play or
                // stop has reset it.
                OnPlayLocal(monitor, umpex.LocalPosition, force);
            }
            else
            {
                // StopCoroutine is passed a new enumerator here, so it matches no running
                // instance.
                daemon.StopCoroutine(PlayCoroutine(monitor, sync));
                daemon.StartCoroutine(PlayCoroutine(monitor, sync));
            }
        }

        /// <summary>
        /// Only stores the request. LateUpdate runs it, so several calls in one frame collapse into
        /// the last one.
        /// </summary>
        public static void OnPlay(string monitor, bool isLocal, bool force = false, bool sync = false)
        {
            requestPlayInfo_ = new RequestPlayInfo(monitor, isLocal, force, sync);
        }

        /// <summary>
        /// Stops the local player and sends the play request. It never starts playback itself. It
        /// reaches yield break without yielding, so all of its work happens in the StartCoroutine
        /// call.
        /// </summary>
        private static IEnumerator PlayCoroutine(string monitor, bool sync)
        {
            UMP_EX umpex = PlayersEx[monitor];
            if (umpex.ump != null)
            {
                umpex.ump.Control.Stop();
            }

            BaseRequestData base_request = GetRequestData();
            base_request.AddField("monitor_name", monitor);
            base_request.AddField("reload", "0");
            // reload is sent as "0" and length as 1 on every play request.
            base_request.AddField("length", 1);
            if (sync)
            {
                // Asks the server to start a shared play SYNC_DELAY seconds from now, so every
                // client has time to receive the message first.
                base_request.AddField("sync_time", (SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime() + SYNC_DELAY).ToString());
            }
            else
            {
                // A sync_time of 0 makes PlayDelay start without waiting.
                base_request.AddField("sync_time", "0");
            }
            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "/monitor/play",
                             WebRequestManager.ReceiveType.Json, base_request, delegate
                             {
                                 MvMonitorPlayContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                 // The screen is shown only after the server's success reply
                                 // arrives.
                                 IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);
                             });
            Debug.Log("PLAYコマンドを送りました");
            yield break;
        }

        /// <summary>
        /// Handles a status 1 broadcast. position comes from the broadcast's pause_time, and
        /// sync_time is the shared start time.
        /// </summary>
        public static void OnPlaySync(string monitor, float position, long sync_time)
        {
            Debug.Log("PLAYコマンドを受け取りました");
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            // RemotePause is cleared even when the call is ignored for the Enter check.
            umpex.RemotePause = false;
            if (!umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }
            // An empty URL never opens a player.
            if (umpex.Path == "")
            {
                Debug.Log("URLが空");
                return;
            }
            umpex.Local = false;

            // When the cap blocks a new player, CreatePlayer holds the request and this returns
            // without opening anything.
            if (!CreatePlayer(umpex, position, 0))
            {
                return;
            }

            MediaPlayer ump = umpex.ump;
            if (umpex.screen != null)
            {
                // Opens without autoplay, so PlayDelay can seek and wait before playback starts.
                ump.OpenMedia(MediaPathType.AbsolutePathOrURL, umpex.Path, autoPlay: false);
            }

            umpex.screen.Player = ump;
            // Thumbnail screens loop only if SetVideoLoop turned looping on. Other screens always
            // loop.
            if (PlayersEx[monitor].screen.transform.parent.GetComponent<IW_Thumbnail>() != null)
            {
                PlayersEx[monitor].ump.Loop = isLoopByThumbnailGimmick;
            }
            else
            {
                ump.Loop = true;
            }

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);

            // PlayDelay runs on the player component rather than on daemon. It reopens the same
            // path, and with a diff of 0 the start point is not wrapped.
            ump.StopCoroutine(PlayDelay(umpex, position, 0, sync_time));
            ump.StartCoroutine(PlayDelay(umpex, position, 0, sync_time));
            umpex.RemotePause = false;
        }

        /// <summary>
        /// Expects the id to be in PlayersEx and reads it without checking first. The dictionary
        /// indexer throws KeyNotFoundException for an unknown id.
        /// </summary>
        public static void OnPlayLocal(string monitor, double position = 0, bool force = false)
        {
            Debug.Log("ローカルPLAY開始");
            UMP_EX umpex = PlayersEx[monitor];
            umpex.Local = true;
            umpex.RemotePause = false;
            // With a screen, an unforced call on a live or out-of-area monitor is ignored.
            // Otherwise any existing player is stopped, and a player is ensured under the cap.
            if (umpex.screen != null)
            {
                if (!force)
                {
                    if (!umpex.OnDemand || !umpex.Enter)
                    {
                        Debug.Log("オンデマンドでない、またはエリア外なので無視されました");
                        return;
                    }
                }
                if (umpex.ump)
                {
                    umpex.ump.Control.Stop();
                }

                if (!CreatePlayer(umpex, position, 0))
                {
                    return;
                }
                umpex.ump.Loop = true;
            }
            else
            {
                if (!force)
                {
                    if (!umpex.Enter)
                    {
                        Debug.Log("エリア外なので無視されました");
                        return;
                    }
                }
            }
            // A thumbnail gimmick never loops on local play. Other screens always loop.
            if (PlayersEx[monitor].screen.transform.parent.GetComponent<IW_Thumbnail>() != null)
            {
                PlayersEx[monitor].ump.Loop = false;
            }
            else
            {
                PlayersEx[monitor].ump.Loop = true;
            }
            // diff and sync_time are both 0, so playback starts right after the seek, with no wrap
            // and no wait.
            daemon.StopCoroutine(PlayDelay(umpex, position, 0, 0));
            daemon.StartCoroutine(PlayDelay(umpex, position, 0, 0));
            umpex.RemotePause = false;
            // LocalPosition is reset once it has been used, so the next local play starts from 0.
            umpex.LocalPosition = 0f;
            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, true);
        }

        /// <summary>
        /// Returns true when the entry has a player. An entry that already has one returns at once
        /// with nothing changed, including its hold flag.
        /// </summary>
        public static bool CreatePlayer(UMP_EX umpex, double position, long diff)
        {
            if (umpex.ump == null)
            {
                // Keeps the MAX_PLAYS nearest existing players sorted by distance from the avatar,
                // nearest first. Slots that are never filled keep float.MaxValue.
                UMP_EX[] umpex_a = new UMP_EX[MAX_PLAYS];
                float[] umpd = new float[MAX_PLAYS];
                for (int n = 0; n < MAX_PLAYS; n++)
                {
                    umpd[n] = float.MaxValue;
                }
                Vector3 pos = SingletonMonoBehaviour<MoveManager>.Instance.AvatarPosTransform.position;
                {
                    int count = 0;
                    // Example: existing players at distances 5, 2 and 8 leave umpd as 2, 5, 8
                    // followed by float.MaxValue in the rest of the slots.
                    foreach (KeyValuePair<string, UMP_EX> p in PlayersEx)
                    {
                        if (p.Value.ump == null)
                        {
                            continue;
                        }
                        Vector3 pos2 = p.Value.screen.transform.position;
                        float d = Vector3.Distance(pos, pos2);
                        for (int n = 0; n < MAX_PLAYS; n++)
                        {
                            // Inserts d at the first slot it beats and shifts the farther entries
                            // down one, dropping the last.
                            if (d < umpd[n])
                            {
                                if (n < (MAX_PLAYS - 1))
                                {
                                    Array.Copy(umpd, n, umpd, n + 1, MAX_PLAYS - n - 1);
                                    Array.Copy(umpex_a, n, umpex_a, n + 1, MAX_PLAYS - n - 1);
                                }
                                umpd[n] = d;
                                umpex_a[n] = p.Value;
                                break;
                            }
                        }
                        // count is the number of entries that already hold a player. The new entry
                        // is not counted, because its ump is still null.
                        count++;
                    }
                    // Below the cap a new player is always created. At the cap, the farthest
                    // player is evicted only when this screen is nearer than it.
                    if (count < MAX_PLAYS)
                    {
                        umpex.createPlayer();
                    }
                    else
                    {
                        Vector3 pos3 = umpex.screen.transform.position;
                        // Example: at the cap of 10, with the farthest player at 30, a screen at
                        // 12 evicts that player, while a screen at 40 gets nothing.
                        if (Vector3.Distance(pos, pos3) < umpd[MAX_PLAYS - 1])
                        {
                            // Looks the evicted entry up again by the name of its screen's parent.
                            // This relies on the parent object having been renamed to the monitor
                            // id during setup.
                            UMP_EX x = PlayersEx[umpex_a[MAX_PLAYS - 1].screen.transform.parent.name];
                            // Stores the evicted player's time and marks it held, so it can be
                            // resumed from that point later.
                            x.position = x.ump.Control.GetCurrentTime();
                            x.diff = 0;
                            x.removePlayer();
                            // Flags the evicted entry as held and records Time.time in HoleTime.
                            x.PlaybacHold = true;
                            x.HoleTime = Time.time;
                            umpex.createPlayer();
                        }
                    }
                }

                // No player was created. The request is held with its position, diff and time so
                // it can be retried.
                if (umpex.ump == null)
                {
                    // position, diff and HoleTime are stored here, and PlaybacHold is set, when
                    // the cap blocks a new player.
                    umpex.PlaybacHold = true;
                    umpex.position = position;
                    umpex.diff = diff;
                    umpex.HoleTime = Time.time;
                    Debug.Log("新しいプレーヤーは作られません");
                }
                else
                {
                    umpex.PlaybacHold = false;
                }
            }
            return umpex.ump != null;
        }

        /// <summary>
        /// Opens the path on the entry's player, seeks, and can wait for sync_time before playing.
        /// It ends early on an empty path or when no player can be created.
        /// </summary>
        public static IEnumerator PlayDelay(UMP_EX umpex, double position = 0, long diff = 0, long sync_time = 0)
        {
            if (umpex.Path == "")
            {
                Debug.Log("URLが空");
                yield break;
            }

            if (!CreatePlayer(umpex, position, diff))
            {
                yield break;
            }

            MediaPlayer ump = umpex.ump;
            ump.OpenMedia(MediaPathType.AbsolutePathOrURL, umpex.Path, autoPlay: false);
            // SetUMP binds the player to the canvas when full screen is open, otherwise to the
            // in-world screen.
            SetUMP(umpex);
            // Unbinds the in-world screen while seeking, and rebinds it right after Play below.
            umpex.screen.Player = null;
            if (diff > 0)
            {
                long len;
                while ((len = (long)ump.Info.GetDuration()) <= 0)
                {
                    yield return null;
                }
                // Wraps a late joiner's start point into the clip, e.g. position 50, diff 30, len
                // 60 gives 20. Waits above until the duration is known, because len 0 would make
                // the modulo fail.
                double nes = (position + diff) % len;
                position = nes;
            }
            // An on-demand clip that starts at 0 is rewound before the seek.
            if (umpex.OnDemand && position == 0)
            {
                ump.Control.Rewind();
            }
            if (umpex.OnDemand)
            {
                ump.Control.Seek(position);
                Debug.Log("POSITION" + position);
            }
            else
            {
                // Live streams ignore position and jump to the live point.
                ump.SeekToLiveTime(0);
            }
            // 同期
            if (sync_time != 0)
            {
                // sync_time is an absolute game Unix time in seconds. Playback waits until it
                // arrives so every visitor starts together.
                double sync_delay = sync_time - SingletonMonoBehaviour<GameTimeManager>.Instance.GetGameUnixTime();
                if (sync_delay > 0)
                {
                    Debug.Log("同期待ち:" + sync_delay + "秒");
                    // Example: a sync_time of 1003 read at game time 1001 waits 2 seconds. A time
                    // already passed plays at once.
                    yield return new WaitForSeconds((float)sync_delay);
                    // The room may have been torn down, or the visitor may have left the area,
                    // while waiting. Play only if the monitor is still live.
                    if (PlayersEx.Count == 0 || !umpex.Enter)
                    {
                        yield break;
                    }
                }
            }
            ump.Play();
            // Rebinds the in-world screen only now. A full-size canvas bound by SetUMP above keeps
            // the player as well.
            umpex.screen.Player = ump;
            Debug.Log("PLAYしました:start=" + position);
            yield break;
        }

        /// <summary>
        /// Stops one monitor, ignored when its Enter flag is false. Local mode removes the player
        /// straight away. Remote mode sends a stop request and hides the screen when the reply
        /// arrives, without removing the player here.
        /// </summary>
        public static void OnStop(string monitor, bool isLocal)
        {
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.Enter)
            {
                Debug.Log("エリア外なので無視");
                return;
            }
            if (isLocal)
            {
                OnStopLocal(monitor);
            }
            else
            {
                BaseRequestData base_request = GetRequestData();
                base_request.AddField("monitor_name", monitor);
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                    "/monitor/stop",
                                 WebRequestManager.ReceiveType.Json, base_request, delegate
                                 {
                                     MvMonitorStopContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                     IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);
                                 });
                Debug.Log("STOPコマンドを送りました");
            }
        }

        /// <summary>
        /// Handles a status 0 broadcast. It does not check the Enter flag, so it also removes the
        /// player of a monitor outside the area.
        /// </summary>
        public static void OnStopSync(string monitor)
        {
            Debug.Log("STOPコマンドを受け取りました");
            if (!PlayersEx.ContainsKey(monitor))
            {
                Debug.LogError("MISSING MONITOR:" + monitor);
                return;
            }
            UMP_EX umpex = PlayersEx[monitor];

            //ビデオモード（ファイルパス指定)
            umpex.screen.Player = null;
            umpex.removePlayer();

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);

            Debug.Log("STOPしました");
        }

        /// <summary>
        /// Live monitors are ignored. On-demand ones reset LocalPosition, so the next local play
        /// starts from the beginning.
        /// </summary>
        public static void OnStopLocal(string monitor)
        {
            Debug.Log("ローカルSTOP");
            UMP_EX umpex = PlayersEx[monitor];
            if (!umpex.OnDemand)
            {
                Debug.Log("無視されました");
                return;
            }
            umpex.LocalPosition = 0f;

            //ビデオモード（ファイルパス指定)
            umpex.screen.Player = null;
            umpex.removePlayer();

            IW_BridgeGimmick.instance.SwitchDispWebVideoScreen(monitor, false);

            Debug.Log("STOPしました");
        }

        /// <summary>
        /// Parses a broadcast and sends it on by status. Statuses other than 0, 1 and 2 are
        /// ignored.
        /// </summary>
        public static void ReceiveMessage(string json)
        {
            RECV_DATA data = JsonUtility.FromJson<RECV_DATA>(json);
            RoomInfo roomInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo;
            EventTicketInfo eventTicketInfo = SingletonMonoBehaviour<UserInfoManager>.Instance.eventTicketInfo;
            // Ignores broadcasts for other events or rooms. Status 0 is stop, 1 is play, and 2 is
            // pause.
            if ((int)data.event_id != eventTicketInfo.eventId || data.room_id != roomInfo.roomId)
            {
                return;
            }
            switch (data.status)
            {
                case 0:
                    OnStopSync(data.monitor_name);
                    break;
                case 1:
                    OnPlaySync(data.monitor_name, data.pause_time, data.sync_time);
                    break;
                case 2:
                    OnPauseSync(data.monitor_name);
                    break;
            }
        }

        /// <summary>
        /// Releases every player but keeps the map entries.
        /// </summary>
        public static void Cleanup()
        {
            // A later play calls CreatePlayer again, because each entry is left with its path and
            // flags.
            foreach (KeyValuePair<string, UMP_EX> p in PlayersEx)
            {
                p.Value.removePlayer();
            }
        }

        /// <summary>
        /// OnPlay requests run only when this method is called. Requests stored between two calls
        /// collapse into the last one.
        /// </summary>
        public static void LateUpdate()
        {
            // 同フレーム内で何度も呼び出さない
            // 通常のレスポンスでも要求リストを一時保存して最後のLateUpdateで要求する
            if (requestPlayInfo_ != null)
            {
                // Clears the request after running it, so each stored request is played once.
                OnPlayCore(requestPlayInfo_.monitor, requestPlayInfo_.isLocal, requestPlayInfo_.force, requestPlayInfo_.sync);
                requestPlayInfo_ = null;
            }
        }
    }
}
