/*
 * Reacts to the local avatar entering, staying in and leaving trigger areas: share-camera play
 * ranges, authority chat areas, web video player areas, not-speaker areas, loudspeaker areas and
 * private speaker areas. Most enter callbacks first check that the area is in its registered list,
 * then add it to a matching "entering" list, and the exit callbacks remove it again; public
 * getters expose those lists. For share cameras, the name set shareCameraPlayAreaIntoCheckedList
 * records which cameras the avatar is already in range of, so a status request goes out once per
 * entry. A status of 1 starts a webcam receiver, and leaving stops the receiver unless this client
 * is sending. For web video, each player's TryPlay flag stops repeated starts until
 * StopPlayVideoSetup or a failed start clears it.
 */
using System.Collections.Generic;
using System.Linq;
using IwSdk.Common.Constant;
using UnityEngine;
using VRM;
using IwSdk.Component.Area;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using Delta.Core.Utility;
using UnityEngine.SceneManagement;
using Delta.Device;
using RenderHeads.Media.AVProVideo;
using System.Security;
using ImageDistribution;
using Delta.Ui.World;
using Delta.Ui.GameMenu;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        //共有カメラの再生エリアに該当するかどうかを検知する
        public void CheckPlayShareCameraArea()
        {
            // Nothing runs until IW_Bridge reports that the first thumbnail on/off check is
            // finished, so no share-camera status request can start before then.
            if (!IW_Bridge.Instance.isEndFirstTimeThumbnailOnOffCheck) return;
            // For each share camera, the play distance comes from the ShareCamera action on its
            // triggers, and the avatar's position is compared against the camera's transform.
            foreach (var shareCamera in shareCameraList_)
            {
                if (shareCamera == null) continue;
                List<GameObject> triggerList = shareCamera.GetTriggerList();
                IW_GimmickAction_LocalNotify shareCameraLocalNotify = null;
                // The value that wins comes from the last trigger that has a cluster component,
                // even when that trigger's lookup returns null.
                foreach (var trigger in triggerList)
                {
                    IW_GimmickTriggerCluster triggerClusterComp;
                    if (trigger.TryGetComponent<IW_GimmickTriggerCluster>(out triggerClusterComp))
                    {
                        shareCameraLocalNotify = (IW_GimmickAction_LocalNotify)triggerClusterComp.FindActionFirst(IW_GimmickActionType.ShareCamera);
                        
                    }
                }

                // A camera with no ShareCamera action found on any trigger is skipped entirely.
                if (shareCameraLocalNotify != null)
                {
                    float distance = shareCameraLocalNotify.GetShareCameraDistance();
                    Transform avatarPosTransform = MoveManager.Instance.AvatarPosTransform;
                    Transform shareCameraTransform = shareCamera.GetComponent<Transform>();
                    // A distance of 0 turns range checking off for this camera, so neither the
                    // enter branch nor the leave branch runs.
                    if (distance != 0f && IsHitOfVideoPlayArea(avatarPosTransform, shareCameraTransform, distance))
                    {
                        // The name set limits the request to the first check that finds the avatar
                        // in range. For example, the avatar comes within range on one call, the
                        // name is added and one request is sent; later calls see the name and send
                        // nothing until the leave branch removes it.
                        if (shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName) == false)
                        {
                            if(!shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                            {
                                shareCameraPlayAreaIntoCheckedList.Add(shareCamera.GimmickName);
                            }

                            var gimmickName = shareCamera.GimmickName;
                            // The request carries the room id, converted to int, and the camera's
                            // gimmick name.
                            var req = Network.Container.GimmickContentShareCameraStatusContainer.GetRequestData
                                (System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);

                            // The success callback reads the body from the manager's JsonText
                            // property instead of a callback argument.
                            SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest(Network.Container.GimmickContentShareCameraStatusContainer.URL,
                                Network.WebRequest.WebRequestManager.ReceiveType.Json, req,
                                () =>
                                {
                                    var response = Network.Container.GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.JsonText);

                                    // Only a result of "OK" goes on; any other result is dropped
                                    // without a log.
                                    if (response.__bas.result == "OK")
                                    {
                                        var gObj = shareCamera.gameObject;
                                        var status = response.__dat.status;
                                        var w = response.__dat.resolutionWidth;
                                        var h = response.__dat.resolutionHeight;
                                        var cameraFlip = response.__dat.cameraFlip;
                                        var characterUUID = response.__dat.shareCharacterUuid;

                                        // Only status 1 starts playback; any other status leaves
                                        // the camera object as it is.
                                        if (status == 1)
                                        {
                                            //shareWebCamパスを取得する
                                            ImageDistributionServiceManager ids = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
                                            // Checking for a running receiver first keeps a second
                                            // receiver from starting when two status responses for
                                            // the same camera arrive, for example from this method
                                            // and from CheckPlayShareCamera.
                                            if (!ids.IsShareWebCamReceiverEnabled(gObj))
                                            {
                                                // cameraFlip is an int flag; only the value 1 asks
                                                // for a flipped image.
                                                ids.PlayShareWebCamReceiver(characterUUID, gObj, w, h, cameraFlip == 1);
                                            }
                                        }
                                    }
                                },
                                (i, container) => {
                                    // On error the code is only logged, and the name stays in the
                                    // checked set, so no new request is sent until the avatar
                                    // leaves range and comes back.
                                    Debug.Log(string.Format("GimmickContentShareCameraStatus　ErrCode: {0}", System.Convert.ToString(i)));
                                });
                        }
                    } else if (distance != 0f && !IsHitOfVideoPlayArea(avatarPosTransform, shareCameraTransform, distance) && shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                    {
                        if (shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                        {
                            shareCameraPlayAreaIntoCheckedList.Remove(shareCamera.GimmickName);
                        }

                        GameObject gobj = shareCamera.gameObject;
                        ImageDistributionServiceManager ids = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
                        // A client that is itself sending this camera keeps its stream when
                        // walking out of range; only a pure receiver is stopped.
                        bool playedSender = ids.IsShareWebCamSenderEnabled(gobj);
                        bool playedReceiver = ids.IsShareWebCamReceiverEnabled(gobj);
                        if(!playedSender)
                        {
                            if (playedReceiver)
                            {
                                ids.StopShareWebCam(gobj, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the share cameras whose monitor lies in the given area, then applies the area
        /// phase to each one. INTO always sends a status request without touching the checked name
        /// set. STAY sends one only while the name is not yet recorded, and records it. EXIT clears
        /// the record and stops a receiver that is not also sending. The name set is the same one
        /// CheckPlayShareCameraArea uses, so whichever path records a camera first suppresses the
        /// other's request.
        /// </summary>
        private void CheckPlayShareCamera(IW_AreaBase area, AreaDelegateType type)
        {
            // The Contains check keeps a camera from being processed twice in one call.
            List<IW_Thumbnail> areaShareCamera = new List<IW_Thumbnail>();
            foreach (IW_Thumbnail shareCamera in shareCameraList_)
            {
                if (IsHitOfShareCameraMonitor(shareCamera.gameObject, area))
                {
                    if(!areaShareCamera.Contains(shareCamera))
                    {
                        areaShareCamera.Add(shareCamera);
                    }
                }
            }

            foreach(IW_Thumbnail shareCamera in areaShareCamera)
            {
                switch (type)
                {
                    // An INTO followed by a STAY in the area can send two requests; the
                    // receiver-enabled check in the callback stops a second start.
                    case AreaDelegateType.INTO:
                        {
                            var gimmickName = shareCamera.GimmickName;
                            var req = Network.Container.GimmickContentShareCameraStatusContainer.GetRequestData
                                (System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);

                            SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest(Network.Container.GimmickContentShareCameraStatusContainer.URL,
                                Network.WebRequest.WebRequestManager.ReceiveType.Json, req,
                                () =>
                                {
                                    var response = Network.Container.GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.JsonText);

                                    if (response.__bas.result == "OK")
                                    {
                                        var gObj = shareCamera.gameObject;
                                        var status = response.__dat.status;
                                        var w = response.__dat.resolutionWidth;
                                        var h = response.__dat.resolutionHeight;
                                        var cameraFlip = response.__dat.cameraFlip;
                                        var characterUUID = response.__dat.shareCharacterUuid;

                                        if (status == 1)
                                        {
                                            //shareWebCamパスを取得する
                                            ImageDistributionServiceManager ids = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
                                            if (!ids.IsShareWebCamReceiverEnabled(gObj))
                                            {
                                                ids.PlayShareWebCamReceiver(characterUUID, gObj, w, h, cameraFlip == 1);
                                            }
                                        }
                                    }
                                },
                                (i, container) => {
                                    Debug.Log(string.Format("GimmickContentShareCameraStatus　ErrCode: {0}", System.Convert.ToString(i)));
                                });
                        }
                        break;

                    case AreaDelegateType.STAY:
                        {
                            // Once recorded here, later STAY calls for this camera send nothing
                            // until EXIT or the leave branch of CheckPlayShareCameraArea removes
                            // the name.
                            if (shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName) == false)
                            {
                                if (!shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                                {
                                    shareCameraPlayAreaIntoCheckedList.Add(shareCamera.GimmickName);
                                }

                                var gimmickName = shareCamera.GimmickName;
                                var req = Network.Container.GimmickContentShareCameraStatusContainer.GetRequestData
                                    (System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);

                                SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.StartRequest(Network.Container.GimmickContentShareCameraStatusContainer.URL,
                                    Network.WebRequest.WebRequestManager.ReceiveType.Json, req,
                                    () =>
                                    {
                                        var response = Network.Container.GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<Network.WebRequest.WebRequestManager>.Instance.JsonText);

                                        if (response.__bas.result == "OK")
                                        {
                                            var gObj = shareCamera.gameObject;
                                            var status = response.__dat.status;
                                            var w = response.__dat.resolutionWidth;
                                            var h = response.__dat.resolutionHeight;
                                            var cameraFlip = response.__dat.cameraFlip;
                                            var characterUUID = response.__dat.shareCharacterUuid;

                                            if (status == 1)
                                            {
                                                //shareWebCamパスを取得する
                                                ImageDistributionServiceManager ids = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
                                                if (!ids.IsShareWebCamReceiverEnabled(gObj))
                                                {
                                                    ids.PlayShareWebCamReceiver(characterUUID, gObj, w, h, cameraFlip == 1);
                                                }
                                            }
                                        }
                                    },
                                    (i, container) => {
                                        Debug.Log(string.Format("GimmickContentShareCameraStatus　ErrCode: {0}", System.Convert.ToString(i)));
                                    });
                            }
                        }
                        break;

                    case AreaDelegateType.EXIT:
                        {
                            // Removing the name lets the next INTO or STAY, or the range check,
                            // request the status again.
                            if (shareCameraPlayAreaIntoCheckedList.Contains(shareCamera.GimmickName))
                            {
                                shareCameraPlayAreaIntoCheckedList.Remove(shareCamera.GimmickName);
                            }

                            GameObject gobj = shareCamera.gameObject;
                            ImageDistributionServiceManager ids = SingletonMonoBehaviour<ImageDistributionServiceManager>.Instance;
                            bool playedSender = ids.IsShareWebCamSenderEnabled(gobj);
                            bool playedReceiver = ids.IsShareWebCamReceiverEnabled(gobj);
                            // As in the range check, only a client that is receiving but not
                            // sending has its webcam stream stopped.
                            if (!playedSender)
                            {
                                if (playedReceiver)
                                {
                                    ids.StopShareWebCam(gobj, false);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Records the chat area as entered and logs a warning, without doing anything more.
        /// </summary>
        private void OnAvatarHitDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (chatAreaList_.Contains(thisComponent))
            {
                // The cast requires each entry of chatAreaList_ to be an IW_AuthorityChatArea; any
                // other type throws InvalidCastException.
                IW_AuthorityChatArea authorityChatAreaComp = (IW_AuthorityChatArea)thisComponent;
                chatAreaListEntering_.Add(authorityChatAreaComp);

                Debug.LogWarning("OnAvatarHitDelegateAuthorityArea(): この機能は使用できません。");
            }
        }

        private void OnAvatarStayDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
        }

        private void OnAvatarExitDelegateAuthorityArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // Only areas recorded by the enter callback are removed, so an exit without a matching
            // enter does nothing.
            if (chatAreaListEntering_.Contains(thisComponent))
            {
                IW_AuthorityChatArea authorityChatAreaComp = (IW_AuthorityChatArea)thisComponent;
                chatAreaListEntering_.Remove(authorityChatAreaComp);

                Debug.LogWarning("OnAvatarExitDelegateAuthorityArea(): この機能は使用できません。");
            }
        }

        /// <summary>
        /// This callback checks no registered list. The cast throws if the area is not an
        /// IW_WebVideoPlayerArea.
        /// </summary>
        private void OnAvatarStayDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_WebVideoPlayerArea webVideoPlayerAreaComp = (IW_WebVideoPlayerArea)thisComponent;

            // Only the player bound to this area is considered; the loop stops at the first player
            // that matches it.
            IW_WebVideoPlayer matchedWebVideoPlayerComp = null;
            foreach (IW_WebVideoPlayer webVideoPlayerComp in instance.WebVideoPlayerList)
            {
                var distance = webVideoPlayerComp.SettedDistance;
                Transform avatarPosTransform = MoveManager.Instance.AvatarPosTransform;
                // When the player has no MonitorMesh, a null transform is passed to
                // IsHitOfVideoPlayArea.
                Transform monitorTransform = null;
                if (webVideoPlayerComp.MonitorMesh != null)
                {
                    monitorTransform = webVideoPlayerComp.MonitorMesh.gameObject.GetComponent<Transform>();
                }
 
                // Playback starts when IsHitOfVideoPlayArea reports false for this player's
                // monitor and distance; when it reports true, the loop goes on to other players.
                if (webVideoPlayerComp == webVideoPlayerAreaComp.WebVideoPlayer && !IsHitOfVideoPlayArea(avatarPosTransform, monitorTransform, distance))
                {
                    //ウェブ動画プレイヤー再生中
                    if (webVideoPlayerComp.TryPlay)
                    {
                        break;
                    }

                    // Setting TryPlay before the start makes later Stay and Hit calls skip this
                    // player. StopPlayVideoSetup, or a start that fails because the monitor is
                    // missing, clears it again.
                    webVideoPlayerComp.TryPlay = true;
                    matchedWebVideoPlayerComp = webVideoPlayerComp;
                    break;
                }
            }

            if (matchedWebVideoPlayerComp)
            {
                StartPlayVideoSetup(matchedWebVideoPlayerComp);
            }              
        }

        /// <summary>
        /// Same start rule as the stay callback, but only for registered areas, and the area is
        /// added to the entering list first.
        /// </summary>
        private void OnAvatarHitDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_WebVideoPlayerArea webVideoPlayerAreaComp = null;
            IW_WebVideoPlayer matchedWebVideoPlayerComp = null;
            if (webVideoAreaList_.Contains(thisComponent))
            {
                webVideoPlayerAreaComp = (IW_WebVideoPlayerArea)thisComponent;
                // Add does not deduplicate, so each Hit adds one more entry, and each Exit removes
                // one.
                webVideoAreaListEntering_.Add(webVideoPlayerAreaComp);

                foreach (IW_WebVideoPlayer webVideoPlayerComp in instance.WebVideoPlayerList)
                {
                    var distance = webVideoPlayerComp.SettedDistance;
                    Transform avatarPosTransform = MoveManager.Instance.AvatarPosTransform;
                    Transform monitorTransform = null;
                    if (webVideoPlayerComp.MonitorMesh != null)
                    {
                        monitorTransform = webVideoPlayerComp.MonitorMesh.gameObject.GetComponent<Transform>();
                    }

                    if (webVideoPlayerComp == webVideoPlayerAreaComp.WebVideoPlayer)
                    {
                        // It breaks with no start if an attempt is already flagged, or if
                        // IsHitOfVideoPlayArea reports true for the monitor.
                        if (webVideoPlayerComp.TryPlay || IsHitOfVideoPlayArea(avatarPosTransform, monitorTransform, distance))
                        {
                            break;
                        }

                        webVideoPlayerComp.TryPlay = true;
                        matchedWebVideoPlayerComp = webVideoPlayerComp;
                        break;
                    }
                }
            }

            if (matchedWebVideoPlayerComp)
            {
                StartPlayVideoSetup(matchedWebVideoPlayerComp);
            }
        }

        /// <summary>
        /// It stops playback only for an area recorded as entered whose player has TryPlay set;
        /// otherwise it just removes the record.
        /// </summary>
        private void OnAvatarExitDelegateWebVideoPlayer(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            IW_WebVideoPlayerArea webVideoPlayerAreaComp = null;
            if (webVideoAreaListEntering_.Contains(thisComponent))
            {
                webVideoPlayerAreaComp = (IW_WebVideoPlayerArea)thisComponent;
                webVideoAreaListEntering_.Remove(webVideoPlayerAreaComp);
                Debug.Log("ビデオエリア出た");

                foreach (IW_WebVideoPlayer webVideoPlayerComp in instance.WebVideoPlayerList)
                {
                    if (webVideoPlayerComp == webVideoPlayerAreaComp.WebVideoPlayer)
                    {
                        if (webVideoPlayerComp.TryPlay)
                        {
                            // The return ends the method after the first matching player is
                            // stopped.
                            StopPlayVideoSetup(webVideoPlayerComp);
                            return;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The monitor name is looked up to find its UMP_EX player. If there is none, the entry
        /// bookkeeping is undone: the area is removed from the entering list and TryPlay is
        /// cleared, so a later Stay call can try again. Otherwise Enter is set, and playback
        /// restarts only in the cases below.
        /// </summary>
        public void StartPlayVideoSetup(IW_WebVideoPlayer webVideoPlayer)
        {
            // The area is looked up on the player object or its children; if none is found, the
            // Remove below finds nothing to remove.
            IW_WebVideoPlayerArea webVideoPlayerAreaComp = webVideoPlayer.GetComponentInChildren<IW_WebVideoPlayerArea>();
            bool isShowLog = IsShowLog();

            string monitor = webVideoPlayer.MonitorName;
            UMP_EX ump_ex = VideoSelector.GetUMP_EX(monitor);
            if (isShowLog)
            {
                Debug.Log("umpex=" + (ump_ex == null ? "null" : "ok"));
            }
            if (ump_ex == null)
            {
                if (isShowLog)
                {
                    Debug.LogError(string.Format("OnAvatarHitDelegateWebVideoPlayer(): Monitor does not exist. MonitorName={0}", monitor));
                }
                webVideoAreaListEntering_.Remove(webVideoPlayerAreaComp);
                webVideoPlayer.TryPlay = false;
                return;
            }
            // Enter is set before the branches, so it stays true even when no branch restarts
            // playback.
            ump_ex.Enter = true;
            // In local mode, playback restarts only when the player is not movie-synced and has
            // AutoPlay on.
            if (ump_ex.Local)   // ローカル再生
            {
                // 再生中の端末からの独自再生なので、勝手に視聴機能もとまらない＋他にリモート接続しているクライアントがいる場合も止めない
                if (!webVideoPlayer.MovieSync && webVideoPlayer.AutoPlay)
                {
                    // It stops and restarts the delayed play with zero offsets, then shows the
                    // monitor's screen.
                    StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                    StartCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                    instance.SwitchDispWebVideoScreen(monitor, true);
                }
                else
                {
                    if (isShowLog)
                    {
                        Debug.Log("ローカル再生なので復活しない");
                    }
                }
            }
            else
            {
                if (isShowLog)
                {
                    Debug.Log("umpex.RemotePause=" + ump_ex.RemotePause);
                }
                // When remote playback is paused, nothing restarts and the screen is not shown.
                if (!ump_ex.RemotePause)        // リモートポーズ中は復活しない
                {
                    // adjMovTime is never changed, so the first PlayDelay offset is always 0.0.
                    double adjMovTime = 0.0;
                    if (ump_ex.OnDemand)    // オンデマンド再生
                    {
                        Debug.Log("ステータス受信待ち");
                        // The status arrives through a callback, so the restart and
                        // SwitchDispWebVideoScreen happen later and only if the status is 1.
                        VideoSelector.GetStatus(monitor, (Network.Container.GetMvMonitorStatusResponse d) => {

                            var mv = d.__dat;
                            if (mv.status != 1)
                            {
                                // プレイ中でない
                                Debug.Log("プレイ中でないので復活しない");
                            }
                            else
                            {
                                // Example: nowTime 100 and startTime 40 give adjTime 63, which is
                                // passed as the second argument, and syncTime + 63 as the third.
                                long adjTime = mv.nowTime + 3 - mv.startTime;       // 3秒後に追おっつく。
                                Debug.Log("再開時間：" + adjTime);
                                StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                StartCoroutine(VideoSelector.PlayDelay(ump_ex, adjMovTime, adjTime, mv.syncTime + adjTime));
                                instance.SwitchDispWebVideoScreen(monitor, true);
                            }
                        });
                    }
                    else   // せかんど再生
                    {
                        Debug.Log("ステータス受信待ち");
                        VideoSelector.GetStatus(monitor, (Network.Container.GetMvMonitorStatusResponse d) => {

                            var mv = d.__dat;
                            if (mv.status != 1)
                            {
                                // プレイ中でない
                                Debug.Log("プレイ中でないので復活しない");
                            }
                            else
                            {
                                // Non-on-demand remote playback restarts from zero offsets, once
                                // the monitor reports status 1.
                                StopCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                StartCoroutine(VideoSelector.PlayDelay(ump_ex, 0, 0, 0));
                                instance.SwitchDispWebVideoScreen(monitor, true);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// TryPlay is cleared first, so even when the monitor is missing a later Hit or Stay can
        /// start playback again. After that, the player's Enter flag and local position are reset,
        /// its screen is detached, the player is removed and the screen is hidden.
        /// </summary>
        public void StopPlayVideoSetup(IW_WebVideoPlayer webVideoPlayer)
        {
            webVideoPlayer.TryPlay = false;

            string monitor = webVideoPlayer.MonitorName;
            UMP_EX ump_ex = VideoSelector.GetUMP_EX(monitor);
            if (ump_ex == null)
            {
                Debug.LogError(string.Format("OnAvatarExitDelegateWebVideoPlayer(): Monitor does not exist. WebVideoPlayer.name={0}", monitor));
                return;
            }
            ump_ex.Enter = false;
            ump_ex.LocalPosition = 0;
            ump_ex.screen.Player = null;
            ump_ex.removePlayer();
            instance.SwitchDispWebVideoScreen(monitor, false);
            Debug.Log("STOPしました");
        }

        /// <summary>
        /// It maps each entered area to its bound player, in entry order; any duplicate entries
        /// remain.
        /// </summary>
        public IW_WebVideoPlayer[] GetEnteringWebVideoArea()
        {
            List<IW_WebVideoPlayer> ls = new List<IW_WebVideoPlayer>();
            foreach (IW_WebVideoPlayerArea a in webVideoAreaListEntering_) ls.Add(a.WebVideoPlayer);
            return ls.ToArray();
        }

        /// <summary>
        /// A not-speaker area counts only if CheckRoomInfo accepts its AuthorityType. If it is
        /// rejected, nothing is recorded, so the matching exit finds no record and does nothing
        /// either.
        /// </summary>
        private void OnAvatarHitDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (notSpeakerAreaList_.Contains(thisComponent))
            {
                IW_NotSpeakerArea notSpeakerAreaComp = (IW_NotSpeakerArea)thisComponent;
                if (!CheckRoomInfo(notSpeakerAreaComp.AuthorityType)) return;

                notSpeakerAreaListEntering_.Add(notSpeakerAreaComp);
                Debug.Log("mic off.");
                // マイク無効にする
                MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Add("NotSpeakerArea");

                // The InNotSpeakerArea info is added here and removed on exit.
                PrivateInfomationManager.Instance.AddInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);

                // 非発言エリアに入った際にトーストを表示
                Delta.EditMode.NotSpeakerAreaToastCheck nsatc = notSpeakerAreaComp?.gameObject?.GetComponent<Delta.EditMode.NotSpeakerAreaToastCheck>();
                // A not-speaker area without a NotSpeakerAreaToastCheck component simply shows no
                // toast.
                if (nsatc != null)
                {
                    nsatc.HitNotSpeakerArea();
                }
            }
        }

        private void OnAvatarStayDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
        }

        private void OnAvatarExitDelegateNotSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // The exit runs the same CheckRoomInfo gate, so cleanup happens only when the check
            // passes at exit time.
            if (notSpeakerAreaListEntering_.Contains(thisComponent))
            {
                IW_NotSpeakerArea notSpeakerAreaComp = (IW_NotSpeakerArea)thisComponent;
                if (!CheckRoomInfo(notSpeakerAreaComp.AuthorityType)) return;

                notSpeakerAreaListEntering_.Remove(notSpeakerAreaComp);
                Debug.Log("mic on.");
                // マイク平常状態にする
                MMVVServiceManager.Instance.InputVolumeAdjustmentStacker.Remove("NotSpeakerArea");
                ResetInputVolumeAdjustment();
                PrivateInfomationManager.Instance.RemoveInfo(PrivateInfomationManager.InfoType.InNotSpeakerArea);

                // 非発言エリアから出た際にトーストを非表示にする
                Delta.EditMode.NotSpeakerAreaToastCheck nsatc = notSpeakerAreaComp?.gameObject?.GetComponent<Delta.EditMode.NotSpeakerAreaToastCheck>();
                if (nsatc != null)
                {
                    nsatc.ExitNotSpeakerArea();
                }
            }
        }

        private void ResetInputVolumeAdjustment()
        {
        }

        /// <summary>
        /// One bool on LoudSpeakerVoiceChatManager covers all loudspeaker areas, so OnEnterArea is
        /// sent only when no area is active. Example: entering A sends it; entering overlapping B
        /// does not; leaving A calls OnExitArea with A's Id and clears the flag. The next Stay in B
        /// then sends OnEnterArea for B.
        /// </summary>
        private void OnAvatarHitDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (loudSpeakerAreaList_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerAreaComp = (IW_LoudSpeakerArea)thisComponent;
                // Add does not deduplicate; the stay callback adds the area only when it is
                // missing.
                loudSpeakerAreaListEntering_.Add(loudSpeakerAreaComp);

                if(!LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable)
                {
                    //音声配信中の部屋全キャラに対してラウドスピーカの設定を送信する
                    LoudSpeakerVoiceChatManager.Instance.OnEnterArea(loudSpeakerAreaComp);
                }
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = true;

                CheckPlayShareCamera(thisComponent, AreaDelegateType.INTO);
            }
        }

        /// <summary>
        /// Besides the flag handling shared with the enter callback, this re-records the area if it
        /// is not in the entering list, and passes STAY to the share-camera check.
        /// </summary>
        private void OnAvatarStayDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            if (loudSpeakerAreaList_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerAreaComp = (IW_LoudSpeakerArea)thisComponent;
                if (!loudSpeakerAreaListEntering_.Contains(loudSpeakerAreaComp))
                {
                    loudSpeakerAreaListEntering_.Add(loudSpeakerAreaComp);
                }

                if(!LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable)
                {
                    //音声配信中の部屋全キャラに対してラウドスピーカの設定を送信する
                    LoudSpeakerVoiceChatManager.Instance.OnEnterArea(loudSpeakerAreaComp);
                }
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = true;

                CheckPlayShareCamera(thisComponent, AreaDelegateType.STAY);
            }
        }

        private void OnAvatarExitDelegateLoudSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
            // Only areas recorded as entered are cleaned up: OnExitArea is sent with the area's
            // Id, the shared flag is cleared, and EXIT goes to the share-camera check.
            if (loudSpeakerAreaListEntering_.Contains(thisComponent))
            {
                IW_LoudSpeakerArea loudSpeakerAreaComp = (IW_LoudSpeakerArea)thisComponent;
                loudSpeakerAreaListEntering_.Remove(loudSpeakerAreaComp);

                //音声配信中の部屋全キャラに対してラウドスピーカの設定を送信する
                LoudSpeakerVoiceChatManager.Instance.OnExitArea(loudSpeakerAreaComp.Id);
                LoudSpeakerVoiceChatManager.Instance.loudSpeakerAreaGimmickEnable = false;

                CheckPlayShareCamera(thisComponent, AreaDelegateType.EXIT);

            }
        }

        /// <summary>
        /// It returns a new array, so callers cannot change the entering list through it.
        /// </summary>
        public IW_LoudSpeakerArea[] GetEnteringLoudSpeakerArea()
        {
            List<IW_LoudSpeakerArea> ls = new List<IW_LoudSpeakerArea>();
            foreach (IW_LoudSpeakerArea a in loudSpeakerAreaListEntering_) ls.Add(a);
            return ls.ToArray();
        }

        /// <summary>
        /// It returns every registered loudspeaker area, entered or not.
        /// </summary>
        public IW_LoudSpeakerArea[] GetLoudSpeakerArea()
        {
            return loudSpeakerAreaList_.ToArray();
        }

        /// <summary>
        /// A registered private speaker area is recorded as entered, and its game object is passed
        /// to PrivateSpeakAreaManager.AreaEnter. The share cameras inside it then get an INTO
        /// status check.
        /// </summary>
        private void OnAvatarHitDelegatePrivateSpeakerArea(GameObject avatarObj, IW_AreaBase thisComponent)
        {
           if (privateSpeakerAreaList_.Contains(thisComponent))
           {
               IW_PrivateSpeakerArea loudSpeakerAreaComp = (IW_PrivateSpeakerArea)thisComponent;
               privateSpeakerAreaListEntering_.Add(loudSpeakerAreaComp);

               SingletonMonoBehaviour<Delta.PrivateSpeakArea.PrivateSpeakAreaManager>.Instance.AreaEnter(loudSpeakerAreaComp.gameObject);

               CheckPlayShareCamera(thisComponent, AreaDelegateType.INTO);
            }
        }
    }
}
