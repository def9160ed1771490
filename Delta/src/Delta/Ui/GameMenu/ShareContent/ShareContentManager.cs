/*
 * Coordinates the sharing of PDF content in a room. The host records its parameters, posts start
 * or stop requests to a web endpoint, and on an OK result sends RPCs, either to each user in a
 * private id list or by broadcast; the voice chat connection state decides which. Receivers go
 * through the Recv methods, which open, update or close a ShareContentPopup and the stop and
 * restart info panels. Host UUID, share type, the current ContentParam and the user id list are
 * shared by all these paths, and the join and leave coroutines keep the list current. Initialize,
 * run from Start, must come first because it looks up the panels the other methods use.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.VtClient;
using IwSdk.Component.Gimmick.Gadget;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using Delta.VtClient.Gimmick;
using Delta.Device;

namespace Delta.Ui.GameMenu.ShareContent
{
    public class ShareContentManager : SingletonMonoBehaviour<ShareContentManager>
    {
        /// <summary>
        /// Pdf starts at 1 because ShareContentPopup indexes its content list with the value minus
        /// one (Pdf 1 gives 0, PdfBook 4 gives 3), so the order here must match that list.
        /// </summary>
        public enum ContentType
        {
            None = 0,
            Pdf = 1,
            Image,
            ShareCamera,
            PdfBook,
            Max
        }
        /// <summary>
        /// None means no share is active; IsSharing treats both Private (sent per user in
        /// shareUserIdList_) and Broad (sent by broadcast) as sharing. The integer value is sent in
        /// the play request.
        /// </summary>
        public enum ShareType
        {
            None = 0,
            Private = 1,
            Broad
        }

        /// <summary>
        /// Each constructor fills only the fields that its content type uses and leaves the rest
        /// null or at their defaults.
        /// </summary>
        public class ContentParam
        {
            public ContentType contentType;
            public PdfContentViewer.uiType uiType;
            public PdfContentViewer.PdfParam pdfParam;
            public PdfContentViewer.ScreenParam screenParam;
            public PdfContentViewer.RayPointerParam rayPointerParam;
            public ImageContentViewer.ImageParam imageParam;
            public PdfBookContentViewer.PdfBookParam PdfBookParam;

            public ContentParam(ContentType contentType)
            {
                this.contentType = contentType;
            }

            public ContentParam(ContentType contentType, PdfContentViewer.uiType uiType, PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam)
            {
                this.contentType = contentType;
                this.uiType = uiType;
                this.pdfParam = pdfParam;
                this.screenParam = screenParam;
                this.rayPointerParam = rayPointerParam;
            }
            public ContentParam(ContentType contentType, ImageContentViewer.ImageParam imageParam)
            {
                this.contentType = contentType;
                this.imageParam = imageParam;
            }
            public ContentParam(ContentType contentType, PdfBookContentViewer.PdfBookParam pdfBookParam)
            {
                this.contentType = contentType;
                this.PdfBookParam = pdfBookParam;
            }
        }

        private bool isGimmickEditMode_ = false;
        public bool isGimmickEditMode
        {
            get { return isGimmickEditMode_; }
            set { isGimmickEditMode_ = value; }
        }

        /// <summary>
        /// Matched against the GimmickName of PDF displays and thumbnails, and sent as the gimmick
        /// name in the play and stop requests.
        /// </summary>
        private string curWatchGimmickName_ = string.Empty;
        public string curWatchGimmickName
        {
            get { return curWatchGimmickName_; }
            set { curWatchGimmickName_ = value; }
        }

        /// <summary>
        /// Recomputed from the voice chat state on each send or receive, and reset to None when a
        /// share stops.
        /// </summary>
        private ShareContentManager.ShareType curShareType_ = ShareType.None;

        /// <summary>
        /// An empty string means no host is known; IsShareHostByMySelf compares this value with the
        /// local character UUID.
        /// </summary>
        private string hostUUID_ = string.Empty;
        /// <summary>
        /// Character ids collected by OnOthereUserJoin; every Private-mode RPC loop sends one
        /// message per entry.
        /// </summary>
        private List<int> shareUserIdList_ = new List<int>();

        private ShareContentPopup shareContentPopup_ = null;

        private GimmickSettingPopup gimmickSettingPopup_ = null;

        private ShareContentStopInfo shareStopInfo_ = null;
        private ShareContentRestart shareRestartInfo_ = null;
        public ShareContentRestart shareRestartInfo
        {
            get { return shareRestartInfo_; }
        }

        public string hostUUID
        {
            get { return hostUUID_; }
        }

        public ShareType curShareType
        {
            get { return curShareType_; }
        }


        private PDFController pdfController_;
        public PDFController pdfController
        {
            get { return pdfController_; }
        }

        /// <summary>
        /// The last content sent or received. The restart action reopens the popup from it, and
        /// OnOthereUserJoin resends its PDF fields to late joiners.
        /// </summary>
        private ContentParam curContentParam_;
        private GimmickContentListResponse gimmickContentListResponseCache_;
        public GimmickContentListResponse gimmickContentListResponseCache
        {
            get { return gimmickContentListResponseCache_; }
            set { gimmickContentListResponseCache_ = value; }
        }


        public bool IsExistGimmickSettingPopup
        {
            get
            {
                if (gimmickSettingPopup_ != null)
                {
                    return true;
                }
                return false;
            }
        }

        public ShareCameraContentViewer GetShareCameraContentViewer
        {
            get
            {
                if(shareContentPopup_ != null)
                {
                    return shareContentPopup_.ShareCameraContentViewer;
                }
                return null;
            }
        }


        /// <summary>
        /// Returns null when no popup is open.
        /// </summary>
        public GameObject GetShareCameraScreen
        {
            get
            {
                if(shareContentPopup_!=null)
                {
                    return shareContentPopup_.ShareCameraContentViewer.GetShareCameraScreen();
                }
                return null;
            }
        }


        /// <summary>
        /// True only when a popup exists and has created a camera viewer, which happens only for
        /// ShareCamera content.
        /// </summary>
        public bool IsShareCameraFullScreen
        {
            get
            {
                if(shareContentPopup_!=null)
                {
                    if(shareContentPopup_.ShareCameraContentViewer != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        private IW_Thumbnail.AttributeFlags attributeFlag_;
        public IW_Thumbnail.AttributeFlags AttributeFlag
        {
            get { return attributeFlag_; }
            set { attributeFlag_ = value; }
        }


        public void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Resets all share state to idle and ensures that exactly one PDFController sits on this
        /// object.
        /// </summary>
        public void Initialize()
        {
            isGimmickEditMode_ = false;
            curWatchGimmickName_ = string.Empty;
            hostUUID_ = string.Empty;
            curShareType_ = ShareType.None;
            shareUserIdList_ = new List<int>();

            shareContentPopup_ = null;
            shareStopInfo_ = null;
            shareRestartInfo_ = null;
            // A placeholder param, so the Send methods can assign PDF fields into curContentParam_
            // before any popup has been opened.
            curContentParam_ = new ContentParam(ContentType.None, PdfContentViewer.uiType.None, null, null, null);
            // The component is added only when it is absent, so calling Initialize again does not
            // stack duplicates.
            if (this.gameObject.GetComponent<PDFController>() == null)
            {
                this.gameObject.AddComponent<PDFController>();
            }
            pdfController_ = this.gameObject.GetComponent<PDFController>();

            // The panels are found by name under MainMenu's FullFrame child, so renaming them in
            // the hierarchy breaks this lookup.
            Transform myMenu = MainMenu.Instance.transform.Find("FullFrame");
            shareStopInfo_ = myMenu.transform.Find("ShareContentStopInfo").GetComponent<ShareContentStopInfo>();
            shareStopInfo_.Initialize(null);
            shareRestartInfo_ = myMenu.transform.Find("ShareContentRestartInfo").GetComponent<ShareContentRestart>();
            shareRestartInfo_.Initialize(null);
            // The lambda reads curContentParam_ when it runs, so a restart reopens whatever
            // content was stored most recently, not what was stored here.
            shareRestartInfo_.SetRestartAction(() =>
            {
                shareRestartInfo_.CloseToContentView2(curContentParam_, null);
            });
        }


        public void CreateShareContentPopup(ContentParam contentParam, Action closeAction = null)
        {
            // A second call while a popup is open is ignored; the existing popup and
            // curContentParam_ stay unchanged.
            if (shareContentPopup_ != null)
            {
                return;
            }
            curContentParam_ = contentParam;
            shareContentPopup_ = (ShareContentPopup)PopupManager.Instance.OpenPopup("Prefab/ShareContent/ShareContentsPopup", false, false);
            shareContentPopup_.Initialize(contentParam);
        }

        public void CreateGimmickSettingPopup()
        {
            // Only one settings popup is opened; later calls return while it is still referenced.
            if (gimmickSettingPopup_ != null)
            {
                return;
            }

            gimmickSettingPopup_ = (GimmickSettingPopup)PopupManager.Instance.OpenPopup("Prefab/ShareContent/GimmickSettingPopup", false, false);
            gimmickSettingPopup_.Initialize();
        }


        /// <summary>
        /// Starts a share as host. It stores the parameters, picks the share type, posts a play
        /// request with the room id, gimmick name and share type, and only after an OK response
        /// sends the start RPCs and invokes callback.
        /// </summary>
        public void SendStartSharePDFContent(string hostUuid, PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam, Action callback)
        {
            hostUUID_ = hostUuid;

            curContentParam_.pdfParam = pdfParam;
            curContentParam_.screenParam = screenParam;
            curContentParam_.rayPointerParam = rayPointerParam;

            // Connected picks Private and Disconnected picks Broad. Any other connection state
            // keeps the previous curShareType_, so it can stay None.
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                curShareType_ = ShareType.Private;
            }
            else if(PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                curShareType_ = ShareType.Broad;
            }

            string watchGimmickName = ShareContentManager.Instance.curWatchGimmickName;
            // The share type goes out as its integer value: None 0, Private 1, Broad 2.
            BaseRequestData requestData = GimmickContentSharePdfPlayContainer.GetRequestData(Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId), watchGimmickName, (int)curShareType_);
            WebRequestManager.Instance.StartRequest(GimmickContentSharePdfPlayContainer.URL,
                         WebRequestManager.ReceiveType.Json,
                         (WWWForm)requestData,
                         () =>
                         {
                             var response = GimmickContentSharePdfPlayContainer.GetResponse(WebRequestManager.Instance.JsonText);
                             // On any result other than "OK", no RPC is sent and callback is not
                             // invoked.
                             if (response.__bas.result == "OK")
                             {
                                 switch (curShareType_)
                                 {
                                     case ShareType.Private:
                                         // One RPC per user id; with an empty list nothing is sent
                                         // in Private mode.
                                         foreach (int shareUserId in shareUserIdList_)
                                         {
                                             NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, shareUserId, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                                         }
                                         break;
                                     case ShareType.Broad:
                                         {
                                             IW_BridgeGimmick iwBridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
                                             // Every display whose name matches the watched
                                             // gimmick is updated locally, with the bank id
                                             // converted into that display's local index, before a
                                             // single broadcast RPC is sent.
                                             foreach (IW_PDFDisplay pdfDisplay in iwBridgeGimmick.pdfDisplayList)
                                             {
                                                 if (pdfDisplay.GimmickName == curWatchGimmickName_)
                                                 {
                                                     int localIndex  = pdfDisplay.BankIndexToLocalIndex(pdfParam.bankId);
                                                    iwBridgeGimmick.SendPDFDisplay(pdfDisplay.gameObject,true , localIndex, pdfParam.pageId, IW_BridgeGimmick.ViewerType.None, true);
                                                }
                                             }
                                             // The final false differs from the true that
                                             // OnOthereUserJoin passes when it resends to a single
                                             // joiner.
                                             NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast(hostUUID_, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                                         }
                                         break;
                                 }

                                 if (callback != null)
                                 {
                                     callback();
                                 }
                             }
                         }, null);
        }


        /// <summary>
        /// Sends page, scale and pointer updates over the same RPC path as a start, but with no web
        /// request.
        /// </summary>
        public void SendParamPDFContent(PdfContentViewer.PdfParam pdfParam, PdfContentViewer.ScreenParam screenParam, PdfContentViewer.RayPointerParam rayPointerParam, Action callback)
        {
            string selfUUID = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            // Only the current host sends updates; if hostUUID_ is empty or belongs to someone
            // else, nothing happens.
            if (hostUUID_ != selfUUID)
            {
                return;
            }
            // While the restart panel is showing, updates are dropped and callback is not invoked.
            if (shareRestartInfo_.isView_)
            {
                return;
            }

            curContentParam_.pdfParam = pdfParam;
            curContentParam_.screenParam = screenParam;
            curContentParam_.rayPointerParam = rayPointerParam;

            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                curShareType_ = ShareType.Private;
            }
            else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                curShareType_ = ShareType.Broad;
            }

            switch (curShareType_)
            {
                case ShareType.Private:
                    foreach (int shareUserId in shareUserIdList_)
                    {
                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, shareUserId, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                    }
                    break;
                case ShareType.Broad:
                    {
                        IW_BridgeGimmick iwBridgeGimmick = IW_Bridge.Instance.BridgeGimmick;
                        foreach (IW_PDFDisplay pdfDisplay in iwBridgeGimmick.pdfDisplayList)
                        {
                            if (pdfDisplay.GimmickName == curWatchGimmickName_)
                            {
                                int localIndex  = pdfDisplay.BankIndexToLocalIndex(pdfParam.bankId);
                                iwBridgeGimmick.SendPDFDisplay(pdfDisplay.gameObject, true, localIndex, pdfParam.pageId,IW_BridgeGimmick.ViewerType.None, true);
                            }
                        }
                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContentsByBroadCast(hostUUID_, pdfParam.bankId, pdfParam.pageId, screenParam.scale, screenParam.position, rayPointerParam.position, false);
                    }
                    break;
            }

            if (callback != null)
            {
                callback();
            }
        }

        /// <summary>
        /// Posts a stop request and, on an OK response, sends stop RPCs for the current share type,
        /// then clears the host and share type; shareUserIdList_ is kept.
        /// </summary>
        public void SendStopSharePDFContent(Action callback = null)
        {
            string watchGimmickName = ShareContentManager.Instance.curWatchGimmickName;
            BaseRequestData requestData = GimmickContentSharePdfStopContainer.GetRequestData(Convert.ToInt32(RoomInfoManager.Instance.roomInfo.roomId), watchGimmickName);
            WebRequestManager.Instance.StartRequest(GimmickContentSharePdfStopContainer.URL,
                         WebRequestManager.ReceiveType.Json,
                         (WWWForm)requestData,
                         () =>
                         {
                             var response = GimmickContentSharePdfStopContainer.GetResponse(WebRequestManager.Instance.JsonText);
                             if (response.__bas.result == "OK")
                             {
                                 switch (curShareType_)
                                 {
                                     case ShareType.Private:
                                         foreach (int shareUserId in shareUserIdList_)
                                         {
                                             NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContents(hostUUID_, shareUserId);
                                         }
                                         break;
                                     case ShareType.Broad:
                                         NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StopSharePDFContentsByBroadcast(hostUUID_);
                                         break;
                                 }
                                 // Cleared only after the RPCs, because they carry hostUUID_.
                                 hostUUID_ = string.Empty;
                                 curShareType_ = ShareType.None;

                                 if (callback != null)
                                 {
                                     callback();
                                 }
                             }
                         }, null);

        }

        /// <summary>
        /// Handles a start or update from a host: it stores the param, picks the share type, then
        /// opens or updates the popup depending on whether the host changed, whether this is a join
        /// mid-share, and whether a popup or restart panel is showing.
        /// </summary>
        public void RecvStartSharePDFContent(string hostuuid ,ContentParam contentParam, bool isOnTheWayJoin = false)
        {
            curContentParam_ = contentParam;
            if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected)
            {
                curShareType_ = ShareType.Private;
            }
            else if (PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Disconnected)
            {
                curShareType_ = ShareType.Broad;
            }

            //ホストが他のメンバーだったら
            if (!string.IsNullOrEmpty(hostUUID_) && hostUUID_ != hostuuid)
            {
                // The new host is stored at once, while the popup contents change only after the
                // user confirms the notice.
                hostUUID_ = hostuuid;
                PopupCommonOk popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
                popup.Initialize("展示資料の共有を更新", "メンバーが資料共有を更新しました。", () =>
                {
                    //まだStopが外れてない
                    if(shareRestartInfo_)
                    {
                        shareRestartInfo_.Close();
                    }
                    //コンテンツポップアップすでにある時
                    if (shareContentPopup_)
                    {
                        // The existing viewer is switched to the Sharing UI before the new page
                        // and pointer are applied.
                        shareContentPopup_.PdfContentViewer.SetupUI(PdfContentViewer.uiType.Sharing);
                        shareContentPopup_.PdfContentViewer.SetPDFImage(curContentParam_.pdfParam, curContentParam_.screenParam);
                        shareContentPopup_.PdfContentViewer.RayPointerPosUpdate(curContentParam_.rayPointerParam.position);

                    }
                    else
                    {
                        CreateShareContentPopup(curContentParam_, () =>
                        {
                        });
                    }
                }, null, true);
            }
            else
            {
                // A user who joins mid-share gets the restart panel rather than a popup that opens
                // on its own.
                if(isOnTheWayJoin)
                {
                    hostUUID_ = hostuuid;
                    ShareRestartView();
                }
                else if (shareContentPopup_ == null && !shareRestartInfo_.isView_)
                {
                    hostUUID_ = hostuuid;
                    CreateShareContentPopup(curContentParam_, () =>
                    {
                    });
                }
                //リストア中
                else if(shareContentPopup_ != null && !shareRestartInfo_.isView_)
                {
                    hostUUID_ = hostuuid;
                    shareContentPopup_.PdfContentViewer.SetPDFImage(curContentParam_.pdfParam, curContentParam_.screenParam);
                    shareContentPopup_.PdfContentViewer.RayPointerPosUpdate(curContentParam_.rayPointerParam.position);
                }
            }
        }

        /// <summary>
        /// Closes any popup and restart panel, shows the stop notice to everyone except the host,
        /// and clears all share state, including the user list.
        /// </summary>
        public void RecvStopSharePDFContent(string hostuuid)
        {
            // The sender is stored first so that IsShareHostByMySelf below tests whether this
            // client was the host.
            hostUUID_ = hostuuid;
            if (shareContentPopup_)
            {
                shareContentPopup_.Close(null);
                shareContentPopup_ = null;
            }

            if (shareRestartInfo_)
            {
                shareRestartInfo_.Close();
            }

            if (!IsShareHostByMySelf())
            {
                ShareStopView(ContentType.Pdf);
            }
            hostUUID_ = string.Empty;
            curShareType_ = ShareType.None;
            shareUserIdList_.Clear();
        }


        /// <summary>
        /// Coroutine for a user joining. It adds their character id once, waits waitTimer seconds,
        /// and then, if this client hosts a Private share, resends the current page to that user
        /// alone. An unknown uuid ends it at once.
        /// </summary>
        public IEnumerator OnOthereUserJoin(string uuid, float waitTimer = 1.0f)
        {
            int userId = -1;
            if (RoomInfoManager.Instance.GetRoomUserinfo(uuid) == null)
            {
                yield break;
            }
            RoomUserinfo userinfo = RoomInfoManager.Instance.GetRoomUserinfo(uuid);
            userId = userinfo.characterId;

            if (!shareUserIdList_.Contains(userId))
            {
                shareUserIdList_.Add(userId);
            }
            yield return new WaitForSeconds(waitTimer);
            if (IsShareHostByMySelf())
            {
                switch (curShareType_)
                {
                    case ShareType.Private:
                        NetworkPlayerManager.Instance.SelfAvatar.RpcSend_StartSharePDFContents(hostUUID_, userId, curContentParam_.pdfParam.bankId, curContentParam_.pdfParam.pageId, curContentParam_.screenParam.scale, curContentParam_.screenParam.position, curContentParam_.rayPointerParam.position, true);
                        break;
                    // Broadcast shares send nothing here.
                    case ShareType.Broad:
                        break;
                }
            }
            yield return null;
        }



        /// <summary>
        /// Coroutine for a user leaving. The user's info is read before the wait, so it must still
        /// be in the room info when the coroutine starts. After the wait, a departing host is
        /// handled as a stop, and the local user leaving clears the local share state.
        /// </summary>
        public IEnumerator OnOthereUserLeave(string uuid, float waitTimer = 1.0f)
        {
            if (RoomInfoManager.Instance.GetRoomUserinfo(uuid) == null)
            {
                yield break;
            }
            int userId = -1;
            RoomUserinfo userinfo = RoomInfoManager.Instance.GetRoomUserinfo(uuid);
            userId = userinfo.characterId;

            if (shareUserIdList_.Contains(userId))
            {
                shareUserIdList_.Remove(userId);
            }
            yield return new WaitForSeconds(waitTimer);

            if (hostUUID_ == uuid)
            {
                if (IsSharing())
                {
                    // hostUUID_ is passed back in, so IsShareHostByMySelf inside the stop still
                    // checks against the departed host.
                    RecvStopSharePDFContent(hostUUID_);
                }
                yield break;
            }

            string myuuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            if (myuuid == uuid)
            {
                //画面出てたら外すやつ
                if (shareRestartInfo_)
                {
                    shareRestartInfo_.Close();
                }
                hostUUID_ = string.Empty;
                curShareType_ = ShareType.None;
                shareUserIdList_.Clear();
            }
        }

        /// <summary>
        /// Forgets the popup reference without closing it and shows the restart panel. The popup
        /// calls this on itself when it closes while sharing, so later receives see no popup.
        /// </summary>
        public void ShareRestartView()
        {
            shareContentPopup_ = null;
            shareRestartInfo_.Open();
        }


        public void ShareStopView(ContentType contentType)
        {
            if (shareStopInfo_)
            {
                shareStopInfo_.Open(contentType);
            }
        }


        /// <summary>
        /// Returns the first display whose GimmickName matches, or null if none does.
        /// </summary>
        public IW_PDFDisplay GetTargetPDFDisplay(string displayName)
        {
            IW_PDFDisplay ret = null;
            List<IW_PDFDisplay> pdfDisplayList = IW_Bridge.Instance.BridgeGimmick.pdfDisplayList;
            foreach (IW_PDFDisplay pdfDisplay in pdfDisplayList)
            {
                if (pdfDisplay.GimmickName == displayName)
                {
                    ret = pdfDisplay;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Opens the shop page of the watched gimmick's notify action in the system browser. That browser has no
        /// close handler, so onClose is not called.
        /// </summary>
        public void OpenBrowser(Action onClose)
        {
            // Only the first thumbnail that matches the watched gimmick is checked; the method
            // returns after it whether or not it has a notify action.
            foreach (IW_Thumbnail thumbnail in FindObjectsOfType<IW_Thumbnail>())
            {
                if (thumbnail.GimmickName != curWatchGimmickName) continue;
                var notify = thumbnail.GetComponentInChildren<IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify>();
                if (notify != null) DeltaUtility.OpenUrl(notify.GetBrowserURL());
                return;
            }
        }

        /// <summary>
        /// Shows the PDF of the given guid (downloaded from gimmick_content/download/pdf/) full screen, on the named gimmick's PDF display.
        /// </summary>
        public void LocalNotify_WildCard_OpenPDF(string gimmickName, string guid)
        {
            IW_PDFDisplay pdf = GetTargetPDFDisplay(gimmickName);
            // Does nothing if no display matches gimmickName.
            if (pdf == null) return;
            // Replaces the display's index list with a single entry, the index that AppendPDFList
            // returns for the built download URL.
            pdf.Index = new List<int> { IW_Bridge.Instance.BridgeGimmick.AppendPDFList(WebRequestManager.GetResourceURL() + "gimmick_content/download/pdf/" + guid, false) };
            IW_Bridge.Instance.BridgeGimmick.SetPDFFullScreenView(pdf);
        }




        /// <summary>
        /// Returns the local user's staff grade id, or -1 when the user has no staff info.
        /// </summary>
        public int GetMyGradeIdByMySelf()
        {
            string myuuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            StaffInfo staffInfo = RoomInfoManager.Instance.GetStaffInfo(myuuid);
            if (staffInfo != null)
            {
                return (int)staffInfo.gradeId;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// True only when a host is known and it is the local character; an empty hostUUID_ gives
        /// false.
        /// </summary>
        public bool IsShareHostByMySelf()
        {
            bool ret = false;
            string myuuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            if (!string.IsNullOrEmpty(hostUUID_))
            {
                if (hostUUID_ == myuuid)
                {
                    ret = true;
                }
            }
            else
            {
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// Private and Broad count as sharing; None, or any unlisted value, gives false.
        /// </summary>
        public bool IsSharing()
        {
            bool ret = false;
            switch (curShareType_)
            {
                case ShareType.None:
                    {
                        ret = false;
                    }
                    break;
                case ShareType.Private:
                    {
                        ret = true;
                    }
                    break;
                case ShareType.Broad:
                    {
                        ret = true;
                    }
                    break;
            }

            return ret;
        }


        /// <summary>
        /// Reads the uiType of the stored param, independent of curShareType_.
        /// </summary>
        public bool IsSharingContentParam()
        {
            return curContentParam_.uiType == PdfContentViewer.uiType.Sharing;
        }

        public void Destroy()
        {
            // The restart panel was found under MainMenu rather than created here, so it is closed
            // explicitly before the manager's object goes away.
            if(shareRestartInfo_)
            {
                shareRestartInfo_.Close();
            }
            Destroy(this.gameObject);
        }

        public bool IsBoothPoster() => AttributeFlag == IW_Thumbnail.AttributeFlags.boothPoster;
    }
}
