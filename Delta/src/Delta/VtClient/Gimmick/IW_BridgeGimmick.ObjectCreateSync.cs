/*
 * Creates and synchronizes networked gimmick objects, and also shows a full-screen image popup,
 * relays live-video timing, gates local notifications behind a permission request, and resets the
 * bridge's state. To create a synced object, one server entity is requested for each
 * IW_GimmickSynchronize in the prefab, and the pending request is stored in entityRequestList_.
 * Each entity-creation result is matched back to its request by data length. The first match
 * becomes the root and gets a type-1 "create" payload. Later matches get type-2 "child create"
 * payloads that carry the root's entity ID. Receivers instantiate the prefab, assign entity IDs by
 * child index, and cache child messages that arrive before their parent exists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Playables;
using UnityEngine.UI;

using IwSdk.Component;
using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Common;
using IwSdk.Common.Constant;
using Delta.Core.Utility;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.World;
using Delta.Core.Language;
using Delta.Network.WebRequest;
using Delta.Network.Container;
using Delta.Device;
using Delta.Avatar;
using Delta.Ui.GameMenu.ShareContent;
using Cinemachine;
using Constants = IwSdk.Common.Constant;

namespace Delta.VtClient.Gimmick
{

    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Opens the full-screen texture popup on first use and reuses it afterwards, so bankId and
        /// closeAction take effect only when the popup is created. The sprite is rebuilt only when
        /// the texture changes. The texture keeps its native pixel size and its parent is scaled so
        /// the longer side fits the BG rect. Example: a 2000x1000 texture in a 1920x1080 BG is
        /// landscape, so the scale is 1920/2000 = 0.96 and the image shows at 1920x960. A 1000x2000
        /// texture uses 1080/2000 = 0.54.
        /// </summary>
        public void SetSingleImageView(Texture2D putTexture, Action closeAction = null, int bankId = -1, string path = "")
        {
            if (imageFullView == null)
            {
                imageFullView = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_FullScreenTexture");
                imageFullView.GetComponentInChildren<Popup_FullScreenTexture>().Initialize(bankId, afterClose: closeAction);
            }
            if (imageFullView != null)
            {
                // The popup was initialized through GetComponentInChildren, but this lookup only
                // checks the root object, so the sprite is replaced only when
                // Popup_FullScreenTexture sits on the popup root.
                if (imageFullView.TryGetComponent<Popup_FullScreenTexture>(out var popup))
                {
                    // Passing the texture that is already displayed does nothing, which avoids
                    // creating a new Sprite on each call.
                    if (popup.Replace.sprite == null || popup.Replace.sprite.texture != putTexture)
                    {
                        Vector2 imageSize = putTexture == null ? Vector2.one : new Vector2(putTexture.width, putTexture.height);
                        Vector3 imageViewPosition = new Vector3(0.0f, 0.0f, 0.0f);
                        float imageDixAspect = 1.0f;

                        // If there is no BG child with an Image, the scale stays 1.0 and the image
                        // is shown at native pixel size.
                        if (imageFullView.transform.Find("BG") is Transform rect && rect.gameObject.TryGetComponent<Image>(out var image))
                        {
                            Vector2 parentSlzeSize = new Vector2(image.rectTransform.rect.width, image.rectTransform.rect.height);
                            // A square texture takes the else branch and fits by height.
                            if (imageSize.x > imageSize.y)
                            {
                                imageDixAspect = parentSlzeSize.x / imageSize.x;
                            }
                            else
                            {
                                imageDixAspect = parentSlzeSize.y / imageSize.y;
                            }
                        }
                        else { Debug.LogError("BG missing"); }


                        // The rect covers the whole texture. The pivot is the bottom-left corner.
                        popup.Replace.sprite = Sprite.Create(putTexture, new Rect(0, 0, imageSize.x, imageSize.y), Vector2.zero);
                        popup.Replace.GetComponent<RectTransform>().sizeDelta = new Vector2(imageSize.x, imageSize.y);
                        // Scaling and re-centering are applied to the parent, not to the Image, so
                        // sizeDelta can keep its pixel dimensions.
                        popup.Replace.transform.parent.localScale = new Vector3(imageDixAspect, imageDixAspect, 1.0f);
                        popup.Replace.transform.parent.localPosition = imageViewPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a received operation time to the object's IW_WebVideoPlayer. Objects without
        /// that component are skipped with no log.
        /// </summary>
        private void SetLiveVideoPlayer(GameObject obj, double operationTime)
        {
            if (obj != null && obj.TryGetComponent<IW_WebVideoPlayer>(out var player))
            {
                player.LiveStreamingOperateTime = operationTime;
                Debug.Log("@todo LiveStreaming");
            }
        }
        /// <summary>
        /// Sends the live-video operation time through the object's synchronizer. Byte 0 is a bool
        /// flag that is always true here, and bytes 1 to 8 hold the time as f64.
        /// RecieveLiveVideoPlayer reads the same offsets.
        /// </summary>
        private void SendLiveVideoPlayer(GameObject obj, double operationTime, bool isBroadCast)
        {
            if (obj != null)
            {
                IW_GimmickSynchronize Synchroze = GetGimmickSynchronize(obj);
                if (Synchroze)
                {
                    // The buffer size comes from the action type's registered synchro size, so it
                    // must be at least 9 bytes for the two writes below.
                    byte[] buffer = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.GAT_LIVE_VIDEO_PLAYER)];
                    MrsGen.set_bool(buffer, 0, true);
                    MrsGen.set_f64(buffer, 1, operationTime);
                    SendSynchronize(Synchroze, IW_GimmickActionType.GAT_LIVE_VIDEO_PLAYER, buffer, isBroadCast);
                }
                else
                {
                    Debug.LogWarning("Cannot find IW_GimmickSynchronize when IW_GimmickAction_LiveVideoPlayer : " + obj);
                }
            }
        }
        /// <summary>
        /// Payloads whose flag byte is false are ignored, so only messages with the flag set change
        /// the player.
        /// </summary>
        private void RecieveLiveVideoPlayer(IW_GimmickSynchronize obj, byte[] data)
        {
            if (MrsGen.get_bool(data, 0))
            {
                double operationTime = MrsGen.get_f64(data, 1);
                SetLiveVideoPlayer(obj.gameObject, operationTime);
            }
        }
        /// <summary>
        /// Returns the live list instance, so callers see it emptied when CleanupBridgeGimmick
        /// runs.
        /// </summary>
        public List<IW_Thumbnail> ShareCameraList
        {
            get
            {
                return shareCameraList_;
            }
        }
        public Action ExternalOpenWebviewExec
        {
            get { return callbackOpenWebviewAction_; }
            set { callbackOpenWebviewAction_ = value; }
        }

        /// <summary>
        /// Outside gimmick edit mode, the notification runs at once. In edit mode it runs only
        /// later, in the web request callback, and only if the server answers "OK" and grants
        /// permission. A refusal shows a localized OK popup. Any other result just logs the
        /// server's error message.
        /// </summary>
        private void LocalNotifyPermissionCheck(IW_GimmickBase gimmick, IW_GimmickActionCluster action)
        {
            if (!ShareContentManager.Instance.isGimmickEditMode)
            {
                LocalNotifyAction(gimmick, action);
                return;
            }

            // The gimmick name is read by reflection, so the runtime type must expose a public
            // property named GimmickName that returns a string.
            var gimmickname = (string)gimmick.GetType().GetProperty("GimmickName").GetValue(gimmick);
            var workerId = (int)RoomInfoManager.Instance.roomInfo.roomId;
            var req = GimmickContentPermissionContainer.GetRequestData(workerId, gimmickname);
            // The callback reads the response from the shared WebRequestManager JsonText rather
            // than from a value captured with this request.
            WebRequestManager.Instance.StartRequest(GimmickContentPermissionContainer.URL, WebRequestManager.ReceiveType.Json, req, () =>
            {
                var res = GimmickContentPermissionContainer.GetResponse(WebRequestManager.Instance.JsonText);
                if (res.__bas.result == "OK")
                {
                    if (!res.__dat.isPermission)
                    {
                        var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                        var msg1 = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_1");
                        var msg2 = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_iw_bridgegimmickaction_localnotify_1_2");
                        popup.Initialize(msg1, msg2);
                        return;
                    }
                    LocalNotifyAction(gimmick, action);
                    return;
                }
                Debug.Log("失敗" + res.__err.errMsg);
            });
        }
        /// <summary>
        /// Checks three named parameters independently, so any combination can run, always in the
        /// order ActiveSelectCall, ride-on, get-off. Any exception is caught and logged, so a
        /// failure stops the remaining steps without propagating to the caller.
        /// </summary>
        private void CallPrescribed(IW_GimmickBase rBase, IW_GimmickAction_LocalNotify rThis)
        {
            try
            {
                // CallActiveSelectCall
                if (rThis.FindParameter("CallActiveSelectCall", out var actInt))
                {
                    foreach (var obj in rThis.GetReceiver())
                    {
                        // Receivers that are null, inactive, or lack IW_ActiveSelectCall are
                        // skipped.
                        if (obj != null && obj.activeSelf &&
                            obj.TryGetComponent<IW_ActiveSelectCall>(out var component))
                        {
                            // Each receiver gets its own copy of the integer parameters rather
                            // than a shared list.
                            var list = new List<int>();
                            foreach (var i in actInt.IntParams)
                            {
                                list.Add(i);
                            }
                            component.InteractList(list);
                        }
                    }
                }
                // CallRideOn
                if (rThis.FindParameter("CallRideOn", out var actRideOn))
                {
                    LocalNotify_RideOn(rBase, rThis);
                }
                // CallGetOff
                if (rThis.FindParameter("CallGetOff", out var actGetOff))
                {
                    LocalNotify_RideOff(rBase, rThis);
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("Mikuworld runtime error  " + e.ToString());
            }
        }
        /// <summary>
        /// Resets all per-world bridge state. It re-enables the device camera, runs the Exit*
        /// teardown routines, and clears the caches, trigger tables and registries. Index fields
        /// are set back to -1 and object references to null. The IW_Bridge progress flags are reset
        /// to false.
        /// </summary>
        public void CleanupBridgeGimmick()
        {
            SingletonMonoBehaviour<DeviceTypeManager>.Instance.Camera_.enabled = true;
            
            ExitSaveDataUpdate();
            ExitPDFObject();
            ExitThumbnail();
            ExitChangeSound();

            recieveCache.Clear();
            waitChatComplete_.Clear();

            // DynamicCreateDestroy runs before dynamicCreateBuffer_ is cleared.
            DynamicCreateDestroy();
            dynamicCreateBuffer_.Clear();

            scheduleTriggers_.Clear();
            valueTriggers_.Clear();
            webViewDictionary_.Clear();

            pickupList_.Clear();
            pickupChatAssign_ = -1;
            pickupChatObject_ = null;
            gameBoardAssign_ = -1;
            gameBoardObject_ = null;
            pikeBookAssign_ = -1;
            pikeBookObject_ = null;

            rideOnTargetList_.Clear();
            staticInWorld_ = null;
            selectChatUI_ = null;
            boothTeleport_ = null;

            ClearChatAreaList();
            keyupDic_.Clear();
            keyDownDic_.Clear();

            webVideoPlayerList_.Clear();
            shareCameraList_.Clear();
            shareCameraPlayerMenuInsList.Clear();
            shareCameraPlayAreaIntoCheckedList.Clear();
            rankingBoardUI_.Clear();
            saveRankingBoardList_.Clear();
            saveRankingList_.Clear();
            saveDataList_.Clear();
            webVideoPlayerMenuInsList.Clear();
            webVideoScreenInsList.Clear();
            pdfDisplayList_.Clear();
            worldThumnails_.Clear();
            pollings_.Clear();
            gimmicks_.Clear();
            worldRequested_ = false;
            playables_.Clear();

            // Clears the static synchronizer registry, so lookups by entity ID no longer find the
            // previous world's objects.
            IW_GimmickSynchronize.Clear();

            VideoSelector.Cleanup();
            SingletonMonoBehaviour<IW_Bridge>.Instance.videoSelectorInitCoroutine = null;

            SingletonMonoBehaviour<IW_Bridge>.Instance.EndReceivePDFInfo = false;
            SingletonMonoBehaviour<IW_Bridge>.Instance.EndGimmickSetting = false;
            SingletonMonoBehaviour<IW_Bridge>.Instance.isEndMonitorSearch = false;
            SingletonMonoBehaviour<IW_Bridge>.Instance.isEndFirstTimeThumbnailOnOffCheck = false;
            SingletonMonoBehaviour<IW_Bridge>.Instance.eventWebFilteringInfo = null;
        }

        /// <summary>
        /// Requests one server entity for every synchronizer in createRef, at the given position.
        /// When not in a room, the prefab is simply instantiated locally with no sync, and null is
        /// returned. Null is also returned when createRef has no IW_GimmickBase or fails the
        /// authority or platform check. Sizes here include SERVER_ADD_BYTE, and these stored sizes
        /// are what CreateEntityResult matches against.
        /// </summary>
        private REQUESTRIST_ RequestDynamicObjectEntity(GameObject createRef, int assinInWorldparam, UnityEngine.Vector3 position, bool entdel = true)
        {
            var aRequest = new REQUESTRIST_();
            REQUESTRIST_ refRequest = null;
            if (!IWClient.Instance.inRoom)
            {
                // Instantiated with the prefab's own transform. The position argument is unused on
                // this path.
                GameObject.Instantiate(createRef);
                return null;
            }
            IW_GimmickBase refCreateBase = createRef == null ? null : createRef.GetComponent<IW_GimmickBase>();
            if (createRef != null && refCreateBase != null)
            {
                // 所有権チェック
                if (!CheckRoomInfo(refCreateBase.GetAuthority()))
                {
                    return null;
                }
                // プラットフォームチェック
                if (!CheckPlatform(refCreateBase.GetPlatformId()))
                {
                    return null;
                }
                if (createObjectBuffer_ == null)
                {
                    createObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.GAT_UNKNOWN)];
                }
                refRequest = aRequest;
                aRequest.actionListId_ = assinInWorldparam;
                // リクエストデータを収集
                var refSyncrhonizeList = createRef.GetComponentsInChildren<IW_GimmickSynchronize>(true);
                var refRoot = GetGimmickSynchronize(createRef);
                int nCount = refSyncrhonizeList.Length;
                for (int i = 0; i < nCount; i++)
                {
                    ushort nLenNoEnt = (ushort)refSyncrhonizeList[i].TotalByte;
                    ushort nLenEnt = (ushort)(nLenNoEnt + SERVER_ADD_BYTE);
                    // The root synchronizer's size goes into the request's own dataSize, and every
                    // other synchronizer becomes a child entry.
                    if (refSyncrhonizeList[i] != refRoot)
                    {
                        aRequest.Childs.Add(new REQUESTRIST_.ChildData()
                        {
                            dataSize = nLenEnt,
                            recieverID = i
                        });
                    }
                    else
                    {
                        aRequest.dataSize = nLenEnt;
                    }
                    int pX = 0;
                    int pY = 0;
                    int pZ = 0;
                    // Every entity in the request is created at the same converted position.
                    IW_GimmickSynchronize.ConvertNearcastPosition(position, ref pX, ref pY, ref pZ);

                    IWClient.Instance.CreateEntity(0.0f, pX, pY, pZ, new byte[1], nLenNoEnt, entdel);
                }
                entityRequestList_.Add(aRequest);
            }
            return refRequest;
        }
        /// <summary>
        /// Prepares the prefab's synchronizers once per action, adding a holder synchronizer with
        /// transform sync when isSyncPosition_ is set. IsBuilt is set even after an exception, so a
        /// failed build is logged once and not retried.
        /// </summary>
        private void CheckCreateObjectSynchronize(IW_GimmickAction_ObjectCreate act)
        {
            try
            {
                if (!act.IsBuilt)
                {
                    IW_GimmickBase.BuildSynchronize(act.createObject_);
                    if (act.isSyncPosition_)
                    {
                        var aHolderSync = IW_HolderSynchronize.AddHolderSynchronize(act.createObject_);
                        aHolderSync.EnableSyncTransform();
                    }
                }
            }
            catch
            {
                Debug.LogError("CheckCreateObjectSynchronize Error");
            }
            act.IsBuilt = true;
        }

        /// <summary>
        /// Local creation path for an ObjectCreate action. Nothing happens without both a prefab
        /// and a target transform. Gimmicks that NeedCast rejects are instantiated locally at the
        /// target transform. Otherwise one entity per synchronizer is requested, using raw
        /// TotalByte sizes, and the request is queued for CreateEntityResult.
        /// </summary>
        private void CreateRequestEntity(IW_GimmickAction_ObjectCreate act, GameObject actGimmick, IW_GimmickBase gmk)
        {
            if (createObjectBuffer_ == null)
            {
                createObjectBuffer_ = new byte[IW_GimmickActionCluster.GetSynchroDataSize(IW_GimmickActionType.GAT_UNKNOWN)];
            }
            if (act.createObject_ == null || act.createTransform_ == null)
            {
                return;
            }
            // フラグがない場合は、そのままの方針でInstantiate
            if (!NeedCast(gmk))
            {
                var aChild = GameObject.Instantiate(act.createObject_);
                if (act.createTransform_ != null)
                {
                    aChild.transform.position = act.createTransform_.position;
                    aChild.transform.rotation = act.createTransform_.rotation;
                }
                return;
            }
            // Synchronizers must be built on the prefab before they are enumerated, or the counts
            // and TotalByte sizes would not match what receivers instantiate.
            CheckCreateObjectSynchronize(act);

            var aRequest = new REQUESTRIST_();
            aRequest.actionListId_ = act.listId_;
            var refSyncrhonizeList = act.createObject_.GetComponentsInChildren<IW_GimmickSynchronize>(true);
            var refRoot = GetGimmickSynchronize(act.createObject_);
            int pX = 0;
            int pY = 0;
            int pZ = 0;
            IW_GimmickSynchronize.ConvertNearcastPosition(act.createTransform_, ref pX, ref pY, ref pZ);
            // リクエストデータを収集
            int nChls = refSyncrhonizeList.Length;
            for (int i = 0; i < nChls; i++)
            {
                ushort nLenNoEnt = (ushort)refSyncrhonizeList[i].TotalByte;
                ushort nLenEnt = nLenNoEnt;
                if (refSyncrhonizeList[i] != refRoot)
                {
                    SYNC_TYPE kSyncType = SYNC_TYPE.SYNCHRONIZER;
                    // refSync is looked up on the synchronizer's own object, so in practice the
                    // sync type turns on whether that object also carries an IW_HolderSynchronize.
                    var refSync = refSyncrhonizeList[i].GetComponent<IW_GimmickSynchronize>();
                    var refHolder = refSyncrhonizeList[i].GetComponent<IW_HolderSynchronize>();
                    if (refSync != null && refHolder != null)
                    {
                        kSyncType = SYNC_TYPE.SYNCHRONIZERtoHOLDER;
                    }
                    else
                    {
                        kSyncType = SYNC_TYPE.SYNCHRONIZER;
                    }
                    bool isHolderSync = refHolder != null;
                    aRequest.Childs.Add(new REQUESTRIST_.ChildData()
                    {
                        dataSize = nLenEnt,
                        recieverID = i,
                        syncType = kSyncType,
                        isHolderSync = isHolderSync,
                    });
                }
                else
                {
                    aRequest.dataSize = nLenEnt;
                }
                // act.destoyOnLeave_ is passed on to CreateEntity.
                IWClient.Instance.CreateEntity(0.0f, pX, pY, pZ, new byte[1], nLenNoEnt, act.destoyOnLeave_);
            }
            entityRequestList_.Add(aRequest);
            lastRequest_ = aRequest;
        }

        /// <summary>
        /// Matches a server creation result to a pending request by data length alone, taking the
        /// first request in insertion order whose root or any child has that size. Example: root 40
        /// bytes, children 40 and 12. The first 40 sets the root and sends the create. The second
        /// 40 finds EntityID set and goes to the 40-byte child. A 12 arriving before the root is
        /// queued in Waits. The request is dropped once the root is known and no children remain.
        /// </summary>
        public void CreateEntityResult(ulong entityId, double create_time, ushort len)
        {
            var list = entityRequestList_.Where(e => e.dataSize == len || e.Childs.Exists(c => c.dataSize == len));
            var first = list.FirstOrDefault();

            if (first != null)
            {
                // A root-sized result counts as the root only while EntityID is still 0. After
                // that, the same length is treated as a child.
                if (first.dataSize == len && first.EntityID == 0)
                {
                    SendObjectCreate(entityId, create_time, first);
                }
                else
                {
                    if (first.EntityID > 0)
                    {
                        SendChildCreate(entityId, len, first);
                    }
                    else
                    {
                        first.Waits.Add(new REQUESTRIST_.WaitData()
                        {
                            entityId = entityId,
                            len = len
                        });
                    }
                }
                if (first.EntityID > 0 && first.Childs.Count == 0)
                {
                    entityRequestList_.Remove(first);
                }
            }
            else
            {
                Debug.LogError("CreateEntityResult no Request.");
            }
        }
        /// <summary>
        /// When the request carries a dynamic-object buffer and the action's prefab has
        /// IW_DynamicCreateObjectBase, records the entity ID in that buffer and keeps it in
        /// dynamicCreateBuffer_ for checkAwake. It also overwrites offset 21 of the outgoing create
        /// buffer with 1, which receivers read as the dynamic flag.
        /// </summary>
        private void CheckDynamicObjectCreate(ulong entityId, int worldAssign, IW_DynamicCreateObjectBase.DynamicObjectBuffer cb)
        {
            if (cb == null)
            {
                return;
            }
            var getGObj = worldParamter_.createActionList[worldAssign];
            if (getGObj == null)
            {
                return;
            }
            var refAction = getGObj.GetComponent<IW_GimmickAction_ObjectCreate>();
            if (refAction != null)
            {
                var getObj = refAction.createObject_.GetComponent<IW_DynamicCreateObjectBase>();
                if (getObj != null)
                {
                    int nDyaFlag = 1;
                    if (cb.entityID_ == 0)
                    {
                        cb.entityID_ = entityId;
                    }
                    else
                    {
                        Debug.LogError("既にEntityあるのおかしい");
                    }
                    dynamicCreateBuffer_.Add(cb);
                    MrsGen.set_i32(createObjectBuffer_, 21, nDyaFlag);
                }
            }
        }

        /// <summary>
        /// Writes the 29-byte create header into the shared buffer: u8 kind 1 at 0, i32 action list
        /// index at 1, f64 creation time at 5, u64 local character ID at 13, i32 dynamic flag at
        /// 21, and i32 anyId at 25. It then sends the buffer and flushes any child results that
        /// arrived before the root.
        /// </summary>
        private void SendObjectCreate(ulong entityId, double create_time, REQUESTRIST_ req)
        {
            if (worldParamter_ == null) { return; }

            ulong myId = (ulong)(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId);
            uint pos = 0;
            MrsGen.set_u8(createObjectBuffer_, pos, 1);   // [+0] 処理種別（ 1:生成 2:子生成 ）
            pos += 1;
            MrsGen.set_i32(createObjectBuffer_, pos, req.actionListId_);   // [+1]
            pos += 4;
            MrsGen.set_f64(createObjectBuffer_, pos, create_time);          // [+5] 生成時刻
            pos += 8;
            MrsGen.set_u64(createObjectBuffer_, pos, myId);   // [+13] 操作したユーザID
            pos += 8;
            MrsGen.set_i32(createObjectBuffer_, pos, 0);   // [+21] 動的オブジェクト情報
            pos += 4;
            MrsGen.set_i32(createObjectBuffer_, pos, req.anyId_);   // [+25] anyId
            pos += 4;
            // This must run after the header is written and before sending, because it may replace
            // the 0 at offset 21 with 1.
            CheckDynamicObjectCreate(entityId, req.actionListId_, req.dynamicObjectBuffer);
            SendCreateObjectData(entityId, createObjectBuffer_);
            // EntityID is assigned before the queued children are flushed, because SendChildCreate
            // writes req.EntityID as the parent ID.
            req.EntityID = entityId;
            req.Waits.ForEach(w =>
            {
                SendChildCreate(w.entityId, w.len, req);
            });
        }

        /// <summary>
        /// Sends a child-create payload on the shared buffer: u8 kind 2 at 0, i32 child index at 1,
        /// u64 parent entity ID at 5, sync type as u64 at 13, and zeros at 21 and 25. The matched
        /// child entry is removed, so children of equal size are used up one per result, in list
        /// order.
        /// </summary>
        private void SendChildCreate(ulong entityId, ushort len, REQUESTRIST_ req)
        {
            if (worldParamter_ == null) { return; }

            var child = req.Childs.FirstOrDefault(c => c.dataSize == len);
            if (child != null)
            {
                MrsGen.set_u8(createObjectBuffer_, 0, 2);   // [+0] 処理種別（ 1:生成 2:子生成 ）
                MrsGen.set_i32(createObjectBuffer_, 1, child.recieverID);   // [+1] 子の順番
                MrsGen.set_u64(createObjectBuffer_, 5, req.EntityID);   // [+5] 親のEntityID
                MrsGen.set_u64(createObjectBuffer_, 13, (ulong)child.syncType);   // [+13] syncType
                MrsGen.set_i32(createObjectBuffer_, 21, 0);   // [+21] dyaFlag
                MrsGen.set_i32(createObjectBuffer_, 25, 0);   // [+25] anyId
                SendCreateObjectData(entityId, createObjectBuffer_);
                req.Childs.Remove(child);
            }
            else
            {
                Debug.LogError("SendChildCreate Error.");
            }
        }
        
        /// <summary>
        /// Kind byte 1 means a whole object. Any other value is handled as a child.
        /// </summary>
        public void ReceiveCreateObject(ulong entityId, ulong holderId, byte[] data)
        {
            // 生成なら処理
            if (MrsGen.get_u8(data, 0) == 1)
            {
                creaateObj(entityId, holderId, data);
            }
            else
            {
                createChild(entityId, holderId, data);
            }
        }

        /// <summary>
        /// Rebuilds a remotely requested object. It reads the header written by SendObjectCreate
        /// and checks the action index: with 5 actions, only 0 to 4 pass. It then instantiates the
        /// prefab at the action's transform, assigns the root synchronizer's entity and holder IDs,
        /// applies initial sync data, and adjusts time-based components. Finally it replays any
        /// child messages cached because they arrived first.
        /// </summary>
        private void creaateObj(ulong entityId, ulong holderId, byte[] data)
        {
            if (worldParamter_ == null) { return; }

            uint pos = 1;
            int nWorldAssign = MrsGen.get_i32(data, pos);
            pos += 4;
            double create_time = MrsGen.get_f64(data, pos);   // [+5] 生成時刻

            pos += 8;
            ulong chrId = MrsGen.get_u64(data, pos);   // [+13] 操作したユーザID
            pos += 8;
            int nDyaFlgId = MrsGen.get_i32(data, pos);   // [+21] 動的オブジェクト情報
            pos += 4;
            int anyId = MrsGen.get_i32(data, pos);   // [+25] anyId
            pos += 4;
            Debug.Log("MyIdです " + chrId + " " + nDyaFlgId);

            if (nWorldAssign < 0 || worldParamter_.createActionList.Count - 1 < nWorldAssign)
            {
                return;
            }
            var refObj = worldParamter_.createActionList[nWorldAssign];
            if (refObj == null)
            {
                return;
            }
            var refAction = refObj.GetComponent<IW_GimmickAction_ObjectCreate>();
            if ( refAction == null )
            {
                // アクションギミックから呼び出されていない
                return;
            }

            IW_GimmickSynchronize refOstOutSync = InstantiateObject(refAction);
            refOstOutSync.EntityID = entityId;
            refOstOutSync.HolderID = holderId;

            checkInstantiate(refOstOutSync.gameObject);
            // 同期初期状態を設定する
            RecieveSynchronizeInitData(refOstOutSync, data);

            checkAwake(entityId, refOstOutSync.gameObject, create_time, chrId, anyId);

            // Children cached by createChild under this entity ID are replayed in arrival order,
            // and then the cache entry is dropped.
            if (recieveCache.ContainsKey(entityId))
            {
                recieveCache[entityId].ForEach(r =>
                {
                    createChild(r.EntityID, holderId, r.data);
                });
                recieveCache.Remove(entityId);
            }
        }
        

        private IW_GimmickSynchronize InstantiateObject(IW_GimmickAction_ObjectCreate act)
        {
            CheckCreateObjectSynchronize(act);
            var outObj = GameObject.Instantiate(act.createObject_);
            bool isTransform = act.createTransform_ != null;
            if (isTransform)
            {
                outObj.transform.position = act.createTransform_.position;
                outObj.transform.rotation = act.createTransform_.rotation;
            }
            var outSync = GetGimmickSynchronize(outObj);
            return outSync;
        }

        /// <summary>
        /// Dynamically created objects are forced active, and their holder synchronizer, if
        /// present, gets NotLerp set.
        /// </summary>
        private void checkInstantiate(GameObject obj)
        {
            var refdy = obj.GetComponent<IW_DynamicCreateObjectBase>();
            if ( refdy != null)
            {
                obj.SetActive(true);
                var refhsyncdo = obj.GetComponent<IW_HolderSynchronize>();
                if ( refhsyncdo != null)
                {
                    refhsyncdo.NotLerp = true;
                }
            }
        }

        /// <summary>
        /// Adjusts a freshly instantiated object to the time since its creation. Example: created
        /// at 100, now 105. A non-looping 3-second audio clip ends at 103 and is stopped, while a
        /// 10-second clip is left playing. Pickups are registered once each. Dynamic objects
        /// created by the local user receive their buffered parameters and entity delegate. Every
        /// dynamic object is queued in waitChatComplete_ and stamped with its author.
        /// </summary>
        private void checkAwake(ulong entityId, GameObject obj, double createTime, ulong chrId, int reqId = 0)
        {
            var t = IWTime.CurrentTime;
            foreach (var audio in obj.GetComponentsInChildren<AudioSource>())
            {
                if (audio.clip != null && audio.clip.length + createTime < t && audio.loop == false)
                {
                    audio.playOnAwake = false;
                    audio.Stop();
                }
            }
            var particles = obj.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                // Looping systems are skipped. The loop stops at the first expired non-looping
                // system, so at most one particle system is stopped per call.
                if (particles[i].main.duration + createTime < t)
                {
                    if (particles[i].main.loop)
                    {
                        continue;
                    }
                    particles[i].Stop();
                    break;
                }
            }
            foreach (var anim in obj.GetComponentsInChildren<Animation>())
            {
                // Only clips whose wrap mode is Once are stopped. Looping or clamped clips keep
                // playing.
                if (anim.clip != null && anim.clip.length + createTime < t && anim.clip.wrapMode == WrapMode.Once)
                {
                    anim.playAutomatically = false;
                    anim.Stop();
                }
            }
            foreach (var p in obj.GetComponentsInChildren<IW_Pickup>())
            {
                if (p != null)
                {
                    if (!pickupList_.Contains(p))
                    {
                        pickupList_.Add(p);
                    }
                }
            }

            ulong myId = (UInt64)(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterId);
            var dy = obj.GetComponent<IW_DynamicCreateObjectBase>();
            if (dy != null)
            {
                if (chrId == myId)
                {
                    // The loop breaks right after Remove, which keeps the foreach from continuing
                    // over the modified list.
                    foreach (var cb in dynamicCreateBuffer_)
                    {
                        if ((UInt64)cb.entityID_ == entityId)
                        {
                            dy.parameter_ = cb;
                            dy.SetEntityDelegate(cb.entityDelegate_);
                            dynamicCreateBuffer_.Remove(cb);
                            break;
                        }
                    }
                }
                waitChatComplete_.Add(obj);
                Debug.Log("EntityID待ちリストに追加 ");
                dy.AuthorId = chrId;
                dy.InCheckAwake();
            }
            if (dy != null)
            {
                dy.AuthorId = chrId;
            }
        }

        /// <summary>
        /// Binds a child entity to its synchronizer inside an already created parent. The parent's
        /// entity ID is read at offset 5 and the child index at offset 1. The index resolves into
        /// the parent's GetComponentsInChildren(true) array, the same order the sender used. If the
        /// parent does not exist locally yet, the message is cached under the parent ID for
        /// creaateObj to replay.
        /// </summary>
        private void createChild(ulong entityId, ulong holderId, byte[] data)
        {
            // child_id holds the parent's entity ID, written at offset 5 by SendChildCreate.
            UInt64 child_id = MrsGen.get_u64(data, 5); // Parent Entity ID
            var refSync = IW_GimmickSynchronize.GetSynchronizeByEntityID(child_id);
            if (refSync != null)
            {
                int id = MrsGen.get_i32(data, 1); // 親からの順番

                var allSyn = refSync.gameObject.GetComponentsInChildren<IW_GimmickSynchronize>(true);
                // The index must fall inside the parent's synchronizer array: with 3
                // synchronizers, only 0 to 2 are accepted.
                if (id >= 0 && id < allSyn.Length)
                {
                    allSyn[id].EntityID = entityId;
                    allSyn[id].HolderID = holderId;

                    // 同期初期状態を設定する
                    int kSyncType = (int)MrsGen.get_u64(data, 13);
                    // A holder-linked child gets its initial data only when the parent root has no
                    // IW_HolderSynchronize.
                    if (kSyncType == (int)SYNC_TYPE.SYNCHRONIZERtoHOLDER)
                    {
                        if (refSync.gameObject.GetComponent<IW_HolderSynchronize>() == null)
                        {
                            RecieveSynchronizeInitData(allSyn[id], data);
                        }
                    }
                    else
                    {
                        RecieveSynchronizeInitData(allSyn[id], data);
                    }
                    // Registers the child with its parent root.
                    IW_GimmickSynchronize.AddDynamicRelation(allSyn[id], refSync);
                }
                else
                {
                    Debug.LogError($"createChild Error. id={ id } length={ allSyn.Length} name={refSync.gameObject.name}");
                }
            }
            else
            {
                if (!recieveCache.ContainsKey(child_id)) {
                    recieveCache.Add(child_id, new List<RecieveCreateData>());
                }
                recieveCache[child_id].Add(new RecieveCreateData()
                {
                    EntityID = entityId,
                    data = data,
                });
            }
        }
        
        /// <summary>
        /// Returns true only when every active synchronizer under the object has a nonzero
        /// EntityID. Inactive ones are not checked, and an object with no synchronizers returns
        /// true.
        /// </summary>
        private bool CheckAllSynchronizeReady(GameObject check)
        {
            var all = check.GetComponentsInChildren<IW_GimmickSynchronize>();
            foreach (var child in all)
            {
                if (child.EntityID == 0)
                {
                    // 未生成
                    return false;
                }
            }
            return true;
        }
    }
}
