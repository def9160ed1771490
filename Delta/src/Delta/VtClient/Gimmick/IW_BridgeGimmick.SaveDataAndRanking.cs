/*
 * Drives door warps, gimmick sync and mission data for the bridge gimmick. Door warps resolve a
 * room through the "room/info" request, and present-open and schedule-offset events travel between
 * clients as fixed-offset byte packets. Mission rankings and save data are fetched and pushed
 * through JSON requests on the WebRequestManager singleton, whose JsonText and requestObject the
 * callbacks read back. Save-data updates are queued by SendUpdateSaveData and sent one at a time
 * by CheckSaveDataUpdate, with currentMissionUpdate_ marking the request in flight. Ranking
 * results are written into the entries of saveRankingList_, and any board in saveRankingBoardList_
 * that shows them gets its UI in rankingBoardUI_ rebuilt.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.SaveData;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Mark;
using Twity;
using UnityEngine.UI;
using UnityEngine.Animations;
using UnityEngine.Timeline;
using UnityEngine.SceneManagement;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using VRM;
using RenderHeads.Media.AVProVideo;

namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Sends a door to its destination by room type: a lobby door warps straight to its stored
        /// room code, and a my-room door first asks the server which room to use. Any other room
        /// type does nothing.
        /// </summary>
        private void ChangeRoomCheck(IW_Door gmk)
        {
            switch (gmk.WarpRoomType)
            {
                case IW_Door.eRoomType.ROOM_TYPE_LOBBY:
                    GoNextRoom(gmk, gmk.WarpRoomCode);
                    break;

                case IW_Door.eRoomType.ROOM_TYPE_MYROOM:
                    GoMyRoomCheck(gmk);
                    break;

            }
        }
        /// <summary>
        /// Picks whose room to request from the door's user type: the user ID assigned on the door,
        /// the logged-in user's character, or the owner character of the room currently joined. Any
        /// other type returns without sending a request.
        /// </summary>
        void GoMyRoomCheck( IW_Door gmk)
        {
            string roomId;
            
            

            switch (gmk.DoorWarpUserType)
            {
                case IW_Door.eMyRoomUserType.WARP_MYROOM_USER_ASSIGN_ONLY:
                    {
                        roomId = gmk.DoorAnyUserId;

                    }
                    break;
                case IW_Door.eMyRoomUserType.WARP_MYROOM_USER_LOGIN_ONLY:    
                    {
                        roomId = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
                    }
                    break;
                case IW_Door.eMyRoomUserType.WARP_MYROOM_USER_INROOM_ONLY:
                    {
                        roomId = UserInfoManager.getInstance.UserInfo.JoinRoomInfo.character.characterUuid;
                    }
                    break;
                default:
                    {
                        return;
                    }                
            }
            // The door is parked on the shared manager so that the success and error callbacks,
            // which take no arguments naming it, can find it again through requestObject.
            WebRequestManager.Instance.requestObject = gmk;
            WebRequestManager.Instance.StartRequest("room/info", WebRequestManager.ReceiveType.Json, RoomInfoContainer.GetRequestData(roomId, ""), ApuMyRoomDataGetSuccess, ErrorMyRoomAPI);
        }

        
        /// <summary>
        /// Success callback of the room/info request. A response whose base result is not "OK" is
        /// turned into an error and routed to ErrorMyRoomAPI. An "OK" response sends the door to
        /// the room UUID it returns.
        /// </summary>
        void ApuMyRoomDataGetSuccess()
        {
            var json = WebRequestManager.Instance.JsonText;
            var responseBase = RoomInfoContainer.GetResponse(json);
            if (responseBase.__bas.result != "OK")
            {
                
                // The error container is filled from the response's error block; errVar is set to
                // -1 and errLoc to null because the response carries neither.
                ErrorContainer errorContainer = new ErrorContainer();
                errorContainer.errCode = responseBase.__err.errCode;
                errorContainer.errMsg = responseBase.__err.errMsg;
                errorContainer.errVar = -1;
                errorContainer.errLoc = null;

                ErrorMyRoomAPI(responseBase.__err.errCode, errorContainer);
            }
            else
            {
                IW_Door DoorObj = WebRequestManager.Instance.requestObject as IW_Door;

                // The door's optional success hook receives the resolved room UUID before the warp
                // is started.
                if (DoorObj.apiSuccess_ != null)
                {
                    DoorObj.apiSuccess_(DoorObj, responseBase.__dat.room.roomUuid);
                }

                GoNextRoom(DoorObj, responseBase.__dat.room.roomUuid);
            }
        }


        /// <summary>
        /// Error path shared by the transport failure and by a non-OK result. It logs the code and
        /// message and, when requestObject is still a door, invokes that door's failure hook if one
        /// is set.
        /// </summary>
        void ErrorMyRoomAPI(int errCode, ErrorContainer container)
        {
            Debug.Log(">. RoomDoor action api error ... [ " + errCode + container.errMsg + " ] ");

            IW_Door DoorObj = WebRequestManager.Instance.requestObject as IW_Door;

            if (DoorObj != null)
            {
                if (!ReferenceEquals(DoorObj.apiFailed_, null))
                {
                    DoorObj.apiFailed_(DoorObj, errCode, container.errMsg);
                }
            }
        }


        /// <summary>
        /// Sets up the door's world-change action for a direct warp: no selection UI, the given
        /// room as the target key, no lobby flag and an empty spawn point name. It then runs that
        /// single action through ExecuteTriggerEntry. A door with no world-change action is left as
        /// it is.
        /// </summary>
        void GoNextRoom(IW_Door gmk, string roomId)
        {
            IW_GimmickAction_WorldChange worldAction = gmk.ActionWorldChange;
            if (worldAction == null) return;
            worldAction.isSelectUI_ = false;
            worldAction.changeWorldKey_ = roomId;
            worldAction.isChangeLobby_ = false;
            worldAction.spawnPointName_ = "";

            // A false result from ExecuteTriggerEntry is only logged, and the door gets no other
            // signal.
            if (ExecuteTriggerEntry(gmk, new[] { worldAction }) == false)
            {
                Debug.Log(">. door gmk failed ...");
            }
        }

        // ルームギミックアクションプレゼント同期
        public void SyncRoomPresent(IW_Present gmk)
        {
            if (gmk == null) return;
            // The present gimmick is handed to SetRoomPresent together with its own room-present
            // action.
            SetRoomPresent(gmk, gmk.ActRoomPresent);
        }

        /// <summary>
        /// Packs a present-open event and sends it through the gimmick's synchronize component
        /// without the broadcast flag. Nothing is sent when the gimmick or its synchronize
        /// component is missing.
        /// </summary>
        private void SendPresentOpen(IW_Present gmk, long pId, long gmkId, string targetUserId, IW_GimmickAction_RoomPresent.eSyncType syncType)
        {
            if (gmk == null) return;

            IW_GimmickSynchronize guimmickSynchronize = GetGimmickSynchronize(gmk.gameObject);
            if (guimmickSynchronize == null) return;
            IW_GimmickActionType actionType = IW_GimmickActionType.RoomPresentOpen;

            // The buffer length comes from the size registered for RoomPresentOpen, so the offsets
            // below must stay inside that size.
            byte[] synchroByte = new byte[IW_GimmickActionCluster.GetSynchroDataSize(actionType)];

            // Layout: byte 0 is a valid flag, bytes 1-8 hold pId, bytes 9-16 hold gmkId, bytes
            // 17-20 hold the sync type, and the user ID string starts at 21 with a limit of 64.
            // RecievePresentOpen reads the same offsets, so both sides must change together.
            synchroByte.set_bool(0, true);
            synchroByte.set_i64(1, pId);
            synchroByte.set_i64(9, gmkId);
            synchroByte.set_i32(17, (int)syncType);
            synchroByte.set_str(21, targetUserId, 64);

            SendSynchronize(guimmickSynchronize, actionType, synchroByte, false); 
        }

        /// <summary>
        /// Unpacks a present-open packet with the same offsets SendPresentOpen writes. It drops
        /// null or empty data and packets whose byte-0 flag is false.
        /// </summary>
        public void RecievePresentOpen(IW_GimmickSynchronize obj, byte[] data)
        {
            if (obj == null || ReferenceEquals(data, null)) return;
            if (data.Length < 1) return;
            if (false == data.get_bool(0)) return;
            string targetUserId = "";
            long pId = data.get_i64(1);
            long gmkId = data.get_i64(9);
            int syncTypeInt = data.get_i32(17);
            data.get_str(21, ref targetUserId, 64);
            // The sync type is cast back from the raw int, so a value outside the enum falls
            // through PresentOpen's switch and nothing happens.
            PresentOpen(pId, gmkId, targetUserId, (IW_GimmickAction_RoomPresent.eSyncType)syncTypeInt, obj.gameObject);
        }

        /// <summary>
        /// Applies a present-open event according to its sync stage.
        /// </summary>
        private void PresentOpen(long pId, long gmkId, string targetUserId, IW_GimmickAction_RoomPresent.eSyncType syncType, GameObject obj)
        {
            switch (syncType)
            {
                case IW_GimmickAction_RoomPresent.eSyncType.SEND_UI:
                    {
                        // At the SEND_UI stage the room-present action under the synced object
                        // gets the gimmick ID, present ID and target user. Its sync type then
                        // moves to SEND_ACTION_FUNC, so a later event for it takes the second
                        // branch.
                        IW_GimmickAction_RoomPresent act = obj.GetComponentInChildren<IW_GimmickAction_RoomPresent>();
                        if (act != null)
                        {
                            act.SetGimmick(gmkId, pId, targetUserId);
                            act.SyncType = IW_GimmickAction_RoomPresent.eSyncType.SEND_ACTION_FUNC;
                        }
                    }
                    
                    break;

                case IW_GimmickAction_RoomPresent.eSyncType.SEND_ACTION_FUNC:
                    {

                        // At the SEND_ACTION_FUNC stage the present is looked up by gimmick ID and
                        // hidden outright, but only when it has no Animator anywhere below it,
                        // inactive children included.
                        IW_Present present = instance.GetRoomPresentGimmick(gmkId);
                        if (present == null) break;

                        if (null == present.gameObject.GetComponentInChildren<Animator>(true))
                        {
                            present.gameObject.SetActive(false);
                        }

                    }
                    
                    break;
            }
        }


        /** ミッションランキング作成リクエスト */
        void SendMakeRankingRequest(IW_GimmickAction_SaveDataRanking rankingAction)
        {
            // Nothing is sent when the action or its ranking is missing. The error is only logged.
            if (rankingAction == null)
            {
                Debug.LogError("Savedata RankingAction is null");
                return;
            }
            if (rankingAction.GetSaveDataRanking() == null)
            {
                Debug.LogError("Savedata Ranking is null");
                return;
            }

            // The ranking is created from the keys of every save-data entry it covers, in the
            // order GetSaveData returns them.
            List<string> savedataIdList = new List<string>();
            foreach (IW_SaveData savedata in rankingAction.GetSaveDataRanking().GetSaveData())
            {
                savedataIdList.Add(savedata.Key);
            }

            // The request carries the event ID, the joined room's ID narrowed to int, the key list
            // and the ranking key.
            var request = MissionRankingCreateContainer.GetRequestData(
                UserInfoManager.Instance.eventTicketInfo.eventId,
                (int)UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId,
              savedataIdList,
              rankingAction.GetSaveDataRanking().RankingKey
            );

            WebRequestManager.Instance.StartRequest(
                "mission/ranking/create",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    // The response is parsed, but nothing in it is used.
                    var json = WebRequestManager.Instance.JsonText;
                    var response = MissionRankingCreateContainer.GetResponse(json);

                    // 何もしない
                },
                (int errorCode, ErrorContainer container) =>
                {
                    Debug.LogError("Ranking Create NG");
                    WebRequestManager.DefaultFailureHandling(errorCode, container);

                    // 何もしない
                }
            );

        }

        /// <summary>
        /// Fetches one ranking and applies it locally. It returns early when the client is not in a
        /// room or the ranking is null.
        /// </summary>
        public void RequestRankingGet(IW_SaveRanking targetRanking, Action<IW_SaveRanking> success)
        {

            if (!IWClient.Instance.inRoom) return;

            if (targetRanking == null) return;

            string rankingKey = targetRanking.RankingKey;

            var request = MissionRankingGetContainer.GetRequestData(
                UserInfoManager.Instance.eventTicketInfo.eventId,
                (int)UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId,
                rankingKey);

            WebRequestManager.Instance.StartRequest(
                "mission/ranking/get",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    var json = WebRequestManager.Instance.JsonText;
                    var response = MissionRankingGetContainer.GetResponse(json);

                    // The in-room check is repeated in the callback because the room may be left
                    // while the request is in flight.
                    if (!IWClient.Instance.inRoom) return;

                    // The local ranking is matched by the key in the response, not by
                    // targetRanking itself. Success is reported only when some ranking in
                    // saveRankingList_ has that key.
                    IW_SaveRanking founded = FindRanking(response.__dat.ranking.key);

                    if (founded != null)
                    {
                        MissionRankingGet data = response.__dat.ranking;
                        ApplyRankingData(founded, data.list, data.self);

                        success?.Invoke(founded);
                    }

                },
                (int errorCode, ErrorContainer container) =>
                {
                    Debug.LogError("NG");
                    WebRequestManager.DefaultFailureHandling(errorCode, container);

                    // 何もしない
                }
            );
        }

        /// <summary>
        /// Replaces a ranking's entries with the server list and redraws every board bound to it.
        /// </summary>
        void ApplyRankingData(IW_SaveRanking founded, MissionRankingGetElement[] elements, MissionRankingGetElement self)
        {
            // Clearing first means entries missing from the new list do not linger. An empty list
            // leaves the ranking empty.
            founded.ClearRanking();
            foreach (var one in elements)
            {
                founded.AddRankingElement(one.name, one.point, one.rank, one.characterUuid);
            }
            // The self entry is set only when the server sent one. Otherwise SelfRanking keeps its
            // earlier value.
            if (!ReferenceEquals(self, null)) founded.SelfRanking = new IW_SaveRanking.Ranking(self.name, self.point, self.rank, self.characterUuid);


            // Boards are matched by reference to this ranking object, so a board whose ranking is
            // a different object with the same key is not redrawn here.
            foreach (IW_RankingBoard rk in saveRankingBoardList_)
            {
                if (rk != null && rk.TargetRanking != null)
                {
                    if (rk.TargetRanking == founded)
                    {
                        MakeRankingBoard(rk);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike ApplyRankingData, this matches boards by ranking key string and fills the
        /// separate Rt entry list, which stores no character UUID. Each matching board is cleared,
        /// refilled and redrawn in turn.
        /// </summary>
        public void ApplyWorldRankingBoard(string rankingKey, MissionRankingCreateElement[] elements)
        {
            foreach (IW_RankingBoard rk in saveRankingBoardList_)
            {
                if (rk != null && rk.TargetRanking != null)
                {
                    if (rk.TargetRanking.RankingKey == rankingKey)
                    {
                        rk.TargetRanking.ClearRtRanking();
                        foreach(var one in elements)
                        {
                            rk.TargetRanking.AddRtRankingElement(one.name, one.point, one.rank);
                        }
                        MakeRankingBoard(rk);
                    }
                }
            }
        }

        /** ミッションランキングリクエスト GET */
        public void RequestRankingDataAllGet()
        {
            // Hostingはリクエストを飛ばさない
            if (AppConfig.flowType == AppConfig.FlowType.Hosting)
            {
                return;
            }

            // Fetches all rankings for the current event and room. Hosting flow returns early
            // without sending anything.
            var request = MissionRankingListContainer.GetRequestData(
                UserInfoManager.Instance.eventTicketInfo.eventId,
                (int)UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId);


            WebRequestManager.Instance.StartRequest(
                "mission/ranking/list",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    var json = WebRequestManager.Instance.JsonText;
                    var response = MissionRankingListContainer.GetResponse(json);

                    // Rankings returned by the server with no local entry of the same key are
                    // skipped.
                    foreach (MissionRankingGet rk in response.__dat.rankings)
                    {

                        IW_SaveRanking founded = FindRanking(rk.key);

                        if (founded != null)
                        {
                            ApplyRankingData(founded, rk.list, rk.self);
                        }

                    }
                },
                (int errorCode, ErrorContainer container) =>
                {
                    // Error code -14000 is logged and passed to FailedNextRequest. Every other
                    // code goes to the default failure handling.
                    if( errorCode == -14000)
                    {
                        Debug.LogError("サーバーAPIの移植依頼 mission/ranking/list");

                        SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    }
                    else
                    {
                        WebRequestManager.DefaultFailureHandling(errorCode, container);
                    }
                }     
            );
        }


        /// <summary>
        /// Linear search of saveRankingList_ that returns the first ranking with an equal key, or
        /// null when none matches.
        /// </summary>
        public IW_SaveRanking FindRanking(string key)
        {
            IW_SaveRanking founded = null;

            foreach (IW_SaveRanking rk in saveRankingList_)
            {
                if (rk.RankingKey == key)
                {
                    founded = rk;
                    break;
                }
            }
            return founded;
        }

        /// <summary>
        /// Concatenates every save's own element list into a new list, in the order of saves. Empty
        /// input gives an empty list.
        /// </summary>
        public void ListSavedataElement(IW_SaveData[] saves, out List<IW_SaveData.SaveDataElement> list)
        {
            list = new List<IW_SaveData.SaveDataElement>();

            foreach (var save in saves)
            {
                list.AddRange( save.ListSavedataElement() );
            }
        }

        /// <summary>
        /// Builds one element per display entry by summing the chosen sub-keys of that entry's save
        /// data.
        /// </summary>
        public void ListSavedataElement_WithDisplayData(IW_SaveData[] saves, List<IW_SaveRanking.DisplayData> displayList,out List<IW_SaveData.SaveDataElement> list)
        {
            list = new List<IW_SaveData.SaveDataElement>();

            foreach (var print in displayList)
            {
                //検索
                IW_SaveData saveData = null;
                // The save is matched by reference against the given array. A display entry whose
                // target is not in the array adds no element at all, so the output can be shorter
                // than displayList.
                foreach (var save in saves)
                {
                    if (print.targetData_ == save)
                    {
                        saveData = save;
                        break;
                    }
                }

                if (saveData)
                {
                    int point = 0;
                    int maxPoint = 0;
                    

                    // Example: sub-key a has current 3 and max 5, and sub-key b has max 4 but no
                    // current value yet. The entry gets point 3 and maxPoint 9.
                    foreach (string subkey in print.targetSubKey_)
                    {
                        IW_SaveData.SubKeyPoint current = saveData.FindCurrentSubKey(subkey);
                        IW_SaveData.SubKeyData listParam = saveData.FindSubKey(subkey);


                        // A sub-key with a current value adds both its current point and its max.
                        if (!ReferenceEquals(current, null) && !ReferenceEquals(listParam, null))
                        {
                            point += current.point_;
                            maxPoint += listParam.maxPoint_;
                        }
                        else if (!ReferenceEquals(listParam, null))
                        {
                            // A sub-key defined but not yet reached adds only its max, so its
                            // point counts as 0.
                            maxPoint += listParam.maxPoint_;
                        }
                        else
                        {
                            // A sub-key that is not defined in the save is logged and adds nothing
                            // to either total.
                            Debug.LogError("このサブキーは存在しません " + subkey+" in savedate="+ saveData.Key);
                        }
                    }
                   

                    // The element takes the entry's caption and a null fourth argument.
                    list.Add(new IW_SaveData.SaveDataElement(print.caption_, point, maxPoint, null));
                }

            }

        }

        /// <summary>
        /// Creates or refreshes the UI for a ranking board and hides the board's own mesh and
        /// collider.
        /// </summary>
        public void MakeRankingBoard(IW_RankingBoard board)
        {
            GameObject rankingWindow = null;
            RankingUIController container = null;
            // rankingBoardUI_ maps each board to its wrapper canvas, so the prefab is instantiated
            // only the first time a board is drawn.
            if (!rankingBoardUI_.ContainsKey(board))
            {
                rankingWindow = GameObject.Instantiate((UnityEngine.GameObject)Resources.Load("Prefab/Menu/Ranking/RankingWindow"));                
                container = rankingWindow.AddComponent<RankingUIController>();

                //Canvasを用意しないとMeshのレイヤーにうつらないので…
                GameObject canvasObj = new GameObject("RankingCanvas");
                canvasObj.AddComponent<Canvas>();
                rankingWindow.transform.SetParent(canvasObj.transform);


                rankingBoardUI_.Add(board, canvasObj);
            }
            else
            {
                // On later calls the window is found again through the RankingWindow component
                // under the stored canvas. The prefab root is therefore expected to carry a
                // RankingWindow, which the first path also relies on in SetRanking.
                rankingWindow = rankingBoardUI_[board].GetComponentInChildren<RankingWindow>().gameObject;
                container = rankingWindow.GetComponent<RankingUIController>();
            }


            if (container != null)
            {
                // The window is filled from the board's ranking and placed using the board's
                // transform reference, with 10 passed as the last argument.
                container.SetRanking(rankingWindow.GetComponent<RankingWindow>(), board.TargetRanking, board.TransformReference, 10);
            }

            //ボードは消す
            if (board.TransformReference != null)
            {
                {
                    // Only the renderer and collider are disabled, so the board object stays
                    // active and keeps its transform for the window.
                    MeshRenderer tmp;
                    if (board.TransformReference.gameObject.TryGetComponent<MeshRenderer>(out tmp))
                    {
                        tmp.enabled = false;
                    }
                    Collider collider;
                    if (board.TransformReference.gameObject.TryGetComponent<Collider>(out collider))
                    {
                        collider.enabled = false;
                    }
                }
            }


        }

        /// <summary>
        /// Detaches every queued update from its save data so that responses arriving later do not
        /// write into it. The queued requests themselves stay in the queue.
        /// </summary>
        private void ExitSaveDataUpdate()
        {
            foreach (var q in missionUpdatorQueues_)
            {
                q.targetData_ = null;
            }
        }

        /// <summary>
        /// Sends at most one queued mission update per call. It does nothing while a request is in
        /// flight or the queue is empty.
        /// </summary>
        void CheckSaveDataUpdate()
        {
            if (!ReferenceEquals(currentMissionUpdate_, null)) return;
            if (missionUpdatorQueues_.Count == 0) return;

            // Entries are taken from the front, so updates reach the server in the order
            // SendUpdateSaveData queued them.
            currentMissionUpdate_ = missionUpdatorQueues_[0];
            missionUpdatorQueues_.RemoveAt(0);



            // Every field of the queued entry is passed through unchanged to the update request.
            var request = MissionUpdateContainer.GetRequestData(
               currentMissionUpdate_.event_id, currentMissionUpdate_.room_id, currentMissionUpdate_.key, currentMissionUpdate_.sub_key,
                 currentMissionUpdate_.point_type, currentMissionUpdate_.point, currentMissionUpdate_.point_limit, currentMissionUpdate_.point_min_limit, currentMissionUpdate_.update_limit);

            WebRequestManager.Instance.StartRequest(
                "mission/update",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    var json = WebRequestManager.Instance.JsonText;
                    var response = MissionUpdateContainer.GetResponse(json);

                    // The server's sub-key, point and count overwrite the local current values, so
                    // local state follows the server result rather than the value that was sent.
                    if (currentMissionUpdate_.targetData_ != null)
                    {
                        currentMissionUpdate_.targetData_.SetCurrentSubKey(response.__dat.info.subKey, response.__dat.info.point, response.__dat.info.count);
                    }

                    // Clearing the in-flight entry in both callbacks is what lets the next call to
                    // CheckSaveDataUpdate send the following entry.
                    currentMissionUpdate_ = null;
                },
                (int errorCode, ErrorContainer container) =>
                {
                    // A failed update is dropped without a retry, and the queue moves on.
                    currentMissionUpdate_ = null;
                    WebRequestManager.DefaultFailureHandling(errorCode, container);
                    Debug.LogError("@todo retryとか…？ いや、セーブ駄目でしたすいませんだな NG");
                }
            );

        }

        /// <summary>
        /// Writes a server-reported point and count into the first save data whose key matches.
        /// </summary>
        private void ApplySaveDataCurrent(string key, string subkey, int point, int count)
        {

            bool didit = false;
            foreach (IW_SaveData data in saveDataList_)
            {
                // The loop stops at the first key match even when the sub-key is unknown there, so
                // a later save with the same key is never tried.
                if (data.Key == key)
                {
                    IW_SaveData.SubKeyData target = data.FindSubKey(subkey);
                    if (!ReferenceEquals(target, null))
                    {

                        data.SetCurrentSubKey(subkey, point, count);
                        didit = true;
                    }
                    else
                    {
                        Debug.LogError("Unknown subkey : " + subkey + "   in key : " + key);
                    }
                    break;
                }
            }
        }



        /// <summary>
        /// Queues an update for one sub-key instead of sending it. CheckSaveDataUpdate performs the
        /// actual request.
        /// </summary>
        private void SendUpdateSaveData(IW_SaveData saveData, string key, IW_SaveDataElementType addType, IW_SaveData.SubKeyData sendKey)
        {
            string roomId = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString();
            // The entry copies the event ID, the room ID narrowed to int, and the sub-key's point,
            // max, min and max count. The add type is stored as its enum integer.
            MissionUpdatorQueue q = new MissionUpdatorQueue();
            q.event_id = UserInfoManager.Instance.eventTicketInfo.eventId;
            q.room_id = (int)UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId;
            q.key = key;
            q.sub_key = sendKey.subKey_;
            q.point_type = (int)addType;
            q.point = sendKey.point_;
            q.point_limit = sendKey.maxPoint_;
            q.point_min_limit = sendKey.minPoint_;
            q.update_limit = sendKey.maxCount_;

            // Keeping the save data on the entry lets the response update it, unless
            // ExitSaveDataUpdate clears the link first.
            q.targetData_ = saveData;

            missionUpdatorQueues_.Add(q);
        }


        private void SendTest()
        {
        }

        /// <summary>
        /// Fetches every mission value for the current event and room and applies each through
        /// ApplySaveDataCurrent. Hosting flow returns early without sending anything.
        /// </summary>
        public void RequestSaveDataAllGet()
        {
            // Hostingはリクエストを飛ばさない
            if (AppConfig.flowType == AppConfig.FlowType.Hosting)
            {
                return;
            }

            string roomId = UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId.ToString();

            var request = MissionListContainer.GetRequestData(
                 UserInfoManager.Instance.eventTicketInfo.eventId,
                 (int)UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId
                );


            WebRequestManager.Instance.StartRequest(
                "mission/list",
                WebRequestManager.ReceiveType.Json,
                request,
                () =>
                {
                    var json = WebRequestManager.Instance.JsonText;
                    var response = MissionListContainer.GetResponse(json);

                    foreach (MissionListData list in response.__dat.missionList)
                    {
                        this.ApplySaveDataCurrent(list.key, list.subKey, list.point,  list.count);
                    }


                },
                (int errorCode, ErrorContainer container) =>
                {
                    // Error code -14000 is logged and passed to FailedNextRequest. Every other
                    // code goes to the default failure handling.
                    if (errorCode == -14000)
                    {
                        Debug.LogError("サーバーAPIの移植依頼 mission/list");

                        SingletonMonoBehaviour<WebRequestManager>.Instance.FailedNextRequest();
                    }
                    else
                    {
                        WebRequestManager.DefaultFailureHandling(errorCode, container);
                    }
                }
            );

         }


        /// <summary>
        /// Builds a text dump of all save data. Each save gives a line like "Key:k Point:5". When
        /// sub is true, a second line lists its sub-keys as "s1:p=3 c=1 ".
        /// </summary>
        public string DumpSaveData(bool sub)
        {
            string text = "";
            foreach (var data in saveDataList_)
            {
                text += "Key:" + data.Key + " Point:" + data.CurrentPoint() + "\n";
                if (sub)
                {
                    foreach (KeyValuePair<string, IW_SaveData.SubKeyPoint> kvp in data.CurrentSubKey)
                    {
                        text += kvp.Key + ":p=" + kvp.Value.point_ + " c=" + kvp.Value.count_ + " ";
                    }
                    // The sub-key line is closed with a newline only when the save has at least
                    // one current sub-key, so saves without sub-keys add no blank line.
                    if (data.CurrentSubKey.Count > 0) text += "\n";
                }
            }
            return text;
        }
        /// <summary>
        /// Sets both the skip time and the last skip time of the object's schedule trigger to the
        /// same value. Objects without that trigger are ignored.
        /// </summary>
        private void SetNowTime(GameObject obj, float setTime)
        {
            if (obj != null)
            {
                IW_GimmickTrigger_OnSchedule gmk;
                if (obj.TryGetComponent(out gmk))
                {
                    gmk.SkipTime = setTime;
                    gmk.LastSkipTime = setTime;
                }
            }
        }

        /// <summary>
        /// Sends a schedule offset through the object's synchronize component, with the caller
        /// choosing whether to broadcast. A missing component is logged as a warning.
        /// </summary>
        void SendScheduleOffset(GameObject obj, float offset, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize guimmickSynchronize = GetGimmickSynchronize(obj);


                if (guimmickSynchronize == null)
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_SetScheduleOffset : " + obj);
                    return;
                }


                IW_GimmickActionType actionType = IW_GimmickActionType.ScheduleOffset;

                byte[] synchroByte = new byte[IW_GimmickActionCluster.GetSynchroDataSize(actionType)];

                // Layout: byte 0 is a valid flag and bytes 1-4 hold the offset as a float,
                // matching RecieveScheduleOffset.
                synchroByte.set_bool(0, true);
                synchroByte.set_f32(1, offset);

                SendSynchronize(guimmickSynchronize, actionType, synchroByte, isBroadCast);
            }
        }
        /// <summary>
        /// Applies a received offset to the object's schedule trigger only when the flag byte is
        /// set.
        /// </summary>
        private void RecieveScheduleOffset(IW_GimmickSynchronize obj, byte[] data)
        {
            if (data.get_bool(0))
            {
                float offset = data.get_f32(1);
                SetNowTime(obj.gameObject, offset);
            }
        }


        /// <summary>
        /// Looks up the search entry created for a given selfie action. List.Find returns null when
        /// there is none.
        /// </summary>
        SelfieAvatarSearchData GetSelfieSearch(IW_GimmickAction_SetSelfieCamera dat)
        {
            return selfieSearchData_.Find((SelfieAvatarSearchData e) => { return dat == e.callSelfieAction_; });
        }

        /// <summary>
        /// Same lookup keyed by the avatar ID string instead of the action.
        /// </summary>
        SelfieAvatarSearchData GetSelfieSearch(string avatarIdx)
        {
            return selfieSearchData_.Find((SelfieAvatarSearchData e) => { return avatarIdx == e.callSelfieAvatarId_; });
        }


        /// <summary>
        /// Returns the entry for this action when one exists. Otherwise it appends a new entry,
        /// with all fields left at their defaults, and returns it.
        /// </summary>
        SelfieAvatarSearchData CreateSelfieSearch(IW_GimmickAction_SetSelfieCamera dat)
        {
            var work = selfieSearchData_.Find((SelfieAvatarSearchData e) => { return dat == e.callSelfieAction_; });
            if (ReferenceEquals(work, null))
            {
                work = new SelfieAvatarSearchData();
                selfieSearchData_.Add(work);
            }

            return work;
        }

        /// <summary>
        /// Ignores a null action and otherwise sends the selfie camera setting through
        /// SelfieCameraSend.
        /// </summary>
        public void SelfieCamera(IW_GimmickAction_SetSelfieCamera act)
        {
            if (act == null) return;


            if (NeedCast(act.GetComponentInParent<IwSdk.Component.Gimmick.IW_GimmickBase>()))
            {
                SelfieCameraSend(act);
            }
            else
            {
                SelfieCameraSend(act);
            }
        }
    }
}
