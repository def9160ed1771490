/*
 * Handles several gimmick action kinds for IW_BridgeGimmick: local notifications, schedule
 * offsets, PDF display changes, value storing, color fades and texture swaps. Each handler casts
 * the generic action cluster to its concrete action type and walks that action's receivers. Where
 * NeedCast(gimmick) is true, the handler sends the change over the network with a flag that is
 * true when the gimmick's CastType is Cluster. Otherwise it applies the change on this client
 * through the matching Set method. Local notifications branch on their notify type and mostly
 * drive ShareContentManager, whose watched gimmick name and, in some cases, attribute flag are set
 * before any popup or viewer is opened.
 */
using UnityEngine;
using System.Linq;

using IwSdk.Common.Constant;

using IwSdk.Component.Gimmick;
using IwSdk.Component.Gimmick.Trigger;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.World;
using IwSdk.Component.Gimmick.Gadget;

using UnityEngine.Playables;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Core.Language;


namespace Delta.VtClient.Gimmick
{
    public partial class IW_BridgeGimmick : MonoBehaviour
    {
        /// <summary>
        /// Routes a local-notify action by its NotifyType. The Advocacy and ShareCamera cases share
        /// one pattern: record the gimmick's IW_Thumbnail name on ShareContentManager, then in
        /// gimmick edit mode open the gimmick setting popup, and outside edit mode open the
        /// matching viewer. Some cases first check sharing status on the server. Any type without
        /// its own case goes to CallPrescribed.
        /// </summary>
        private void
        LocalNotifyAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            // The direct cast requires action to be an IW_GimmickAction_LocalNotify; any other
            // runtime type throws InvalidCastException here, before the switch runs.
            IW_GimmickAction_LocalNotify notify = (IW_GimmickAction_LocalNotify)action;
            IW_LocalNotifyType type = notify.NotifyType;


            switch (type)
            {
                case IW_LocalNotifyType.View3D:
                    LocalNotify_View3D(gimmick, notify);
                    break;
                case IW_LocalNotifyType.RideOn:
                    LocalNotify_RideOn(gimmick, notify);
                    break;
                case IW_LocalNotifyType.RideOff:
                    LocalNotify_RideOff(gimmick, notify);
                    break;
                case IW_LocalNotifyType.ActiveSelect:
                    LocalNotify_ActiveSelect(gimmick, notify);
                    break;
                case IW_LocalNotifyType.InquiryPost:
                    LocalNotify_InquiryPost(gimmick, notify);
                    break;
                case IW_LocalNotifyType.Interphone:
                    LocalNotify_Interphone(gimmick, notify);
                    break;
                // Plain wild card: sets both the watched name and AttributeFlag, and outside edit
                // mode does nothing more.
                case IW_LocalNotifyType.Advocacy_WildCard:
                    {
                        IW_Thumbnail thumbnail = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = thumbnail.GimmickName;
                        SingletonMonoBehaviour<ShareContentManager>.Instance.AttributeFlag = thumbnail.AttributeFlag;
                        if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
                        {
                            // The existence check keeps a second settings popup from being created
                            // while one is already open; the same guard appears in every case
                            // below.
                            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                            {
                                SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                            }
                        }
                        break;
                    }
                // Unlike the plain wild card, this case leaves AttributeFlag unchanged; it also
                // does nothing outside edit mode.
                case IW_LocalNotifyType.Advocacy_WildCard_Setting:
                    {
                        IW_Thumbnail thumbnail3 = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = thumbnail3.GimmickName;
                        if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
                        {
                            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                            {
                                SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                            }
                        }
                        break;
                    }
                // Mute variant: leaves AttributeFlag unchanged, and outside edit mode opens a web
                // view for the gimmick.
                case IW_LocalNotifyType.Advocacy_WildCard_Mute:
                    IW_Thumbnail thumbnail1 = gimmick.GetComponent<IW_Thumbnail>();
                    SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = thumbnail1.GimmickName;
                    if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
                    {
                        if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                        {
                            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                        }
                    }
                    else
                    {
				        LocalNotify_WildCard_OpenWebView(gimmick, notify);
                    }
                    break;
                // URL variant: same as the mute variant except that outside edit mode it opens the
                // browser instead of a web view.
                case IW_LocalNotifyType.Advocacy_WildCard_WebURL:
                    IW_Thumbnail thumbnail2 = gimmick.GetComponent<IW_Thumbnail>();
                    SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = thumbnail2.GimmickName;
                    if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
                    {
                        if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                        {
                            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                        }
                    }
                    else
                    {
				        LocalNotify_WildCard_OpenBrowser(gimmick, notify);
                    }
                    break;
                // In edit mode this case first asks the server whether a PDF is being shared for
                // this room and gimmick, because an active share takes priority over opening the
                // panel settings.
                case IW_LocalNotifyType.Advocacy_WildCard_ModelURL:
                    {
                        IW_Thumbnail thumbnail = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = thumbnail.GimmickName;
                        if ( SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode )
                        {
                            string gimmickName = thumbnail.GimmickName;
                            // The room id is converted to an int for the request payload, together
                            // with the gimmick name from the thumbnail.
                            BaseRequestData baseRequestData = GimmickContentSharePdfStatusContainer.GetRequestData(System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);
                            // The callback runs after the JSON reply arrives and reads it from
                            // WebRequestManager.JsonText, so the rest of this case finishes
                            // asynchronously, after the switch has already returned.
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentSharePdfStatusContainer.URL, WebRequestManager.ReceiveType.Json, baseRequestData, delegate {
                                GimmickContentSharePdfStatusResponse response = GimmickContentSharePdfStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                // Any result other than "OK" drops out silently: neither the
                                // confirm popup nor the settings popup is opened.
                                if (response.__bas.result == "OK")
                                {
                                    // Status 1 means a share is in progress, so the user must
                                    // confirm before settings open; any other status opens
                                    // settings directly.
                                    if (response.__dat.status == 1)
                                    {
                                        // 共有側の操作を優先
                                        string desc = "他のユーザーが資料共有中です。\n資料共有を停止してパネルカスタマイズ設定を行いますか？";
                                        // Confirming sends the stop-share request and opens the
                                        // settings popup from the completion callback passed to
                                        // SendStopSharePDFContent, not immediately.
                                        Common2ButtonPopup.Param okButtonParam = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
                                            SingletonMonoBehaviour<ShareContentManager>.Instance.SendStopSharePDFContent(() => {
                                                if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                                                {
                                                    SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                                                }
                                            });
                                        }, true);
                                        // Cancel has no handler, so dismissing the popup leaves
                                        // the share running and opens no settings.
                                        Common2ButtonPopup.Param closeButtonParam = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true);
                                        var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
                                        popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), desc, okButtonParam, closeButtonParam, 2000);
                                    }
                                    else
                                    {
                                        // 共有されていない場合はパネルカスタマイズ設定画面のみを表示
                                        if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                                        {
                                            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Outside edit mode the PDF viewer is opened directly, without the
                            // status check.
                            LocalNotify_WildCard_OpenPDF(gimmick, notify);
                        }
                        break;
                    }
                // Records both the name and AttributeFlag; outside edit mode opens the image
                // viewer for the gimmick.
                case IW_LocalNotifyType.ShareCamera:
                    {
                        IW_Thumbnail iwThumbnail = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = iwThumbnail.GimmickName;
                        SingletonMonoBehaviour<ShareContentManager>.Instance.AttributeFlag = iwThumbnail.AttributeFlag;
                        if ( SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode )
                        {
                            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                            {
                                SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                            }
                        }
                        else
                        {
                            LocalNotify_WildCard_OpenImage(gimmick, notify);
                        }
                        break;
                    }
                // In edit mode this makes up to two chained requests: camera share status, then
                // PDF share status only if a camera share is active. The confirm popup appears
                // only when both report status 1.
                case IW_LocalNotifyType.ShareCameraTest:
                    {
                        IW_Thumbnail iwThumbnail = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = iwThumbnail.GimmickName;
                        if ( SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode )
                        {
                            string gimmickName = iwThumbnail.GimmickName;
                            BaseRequestData baseRequestData = GimmickContentShareCameraStatusContainer.GetRequestData(System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, baseRequestData,
                            //現在共有中かどうか取得
                            delegate{
                                // The reply is read from WebRequestManager's shared JsonText, as
                                // in the model URL case.
                                GimmickContentShareCameraStatusResponse response = GimmickContentShareCameraStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                if (response.__bas.result == "OK")
                                {
                                    // A camera status other than 1 skips the PDF check and opens
                                    // settings directly.
                                    if (response.__dat.status == 1)
                                    {
                                        //共有中の場合
                                        BaseRequestData pdfRequestData = GimmickContentSharePdfStatusContainer.GetRequestData(System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), iwThumbnail.GimmickName);
                                        // The nested request reuses the same room id and gimmick
                                        // name to ask about PDF sharing.
                                        SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentSharePdfStatusContainer.URL, WebRequestManager.ReceiveType.Json, pdfRequestData, delegate {
                                            GimmickContentSharePdfStatusResponse pdfResponse = GimmickContentSharePdfStatusContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                                            if (pdfResponse.__bas.result == "OK")
                                            {
                                                if (pdfResponse.__dat.status == 1)
                                                {
                                                    // 共有側の操作を優先
                                                    string desc = "他のユーザーが資料共有中です。\n資料共有を停止してパネルカスタマイズ設定を行いますか？";
                                                    // Confirming stops the PDF share, not the camera
                                                    // share, and opens settings from that request's
                                                    // completion callback.
                                                    Common2ButtonPopup.Param okButtonParam = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () => {
                                                        SingletonMonoBehaviour<ShareContentManager>.Instance.SendStopSharePDFContent(() => {
                                                            if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                                                            {
                                                                SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                                                            }
                                                        });
                                                    }, true);
                                                    Common2ButtonPopup.Param closeButtonParam = new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true);
                                                    var popup = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
                                                    popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), desc, okButtonParam, closeButtonParam, 2000);
                                                }
                                                else
                                                {
                                                    // 共有されていない場合はパネルカスタマイズ設定画面のみを表示
                                                    if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                                                    {
                                                        SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                                                    }
                                                }
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // 共有されていない場合はパネルカスタマイズ設定画面のみを表示
                                        if (!SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup)
                                        {
                                            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Outside edit mode the camera status request is still made, but its
                            // reply is not parsed: any successful completion opens the browser.
                            string gimmickName = iwThumbnail.GimmickName;
                            BaseRequestData baseRequestData = GimmickContentShareCameraStatusContainer.GetRequestData(System.Convert.ToInt32(SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId), gimmickName);
                            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentShareCameraStatusContainer.URL, WebRequestManager.ReceiveType.Json, baseRequestData, delegate {
                                LocalNotify_WildCard_OpenBrowser(gimmick, notify);
                            }, (int errorCode, ErrorContainer container) => {
                                Debug.Log(string.Format("GimmickContentShareCameraStatus\u3000ErrCode: {0}", errorCode.ToString()));
                            });
                        }
                        break;
                    }
                // 3D wild card: outside edit mode it derives a document id from the viewer PDF URL
                // and either offers a three-button choice or falls back to the web view.
                case IW_LocalNotifyType.Advocacy_WildCard_ThreeD:
                    {
                        IW_Thumbnail iwThumbnail = gimmick.GetComponent<IW_Thumbnail>();
                        SingletonMonoBehaviour<ShareContentManager>.Instance.curWatchGimmickName = iwThumbnail.GimmickName;
                        SingletonMonoBehaviour<ShareContentManager>.Instance.AttributeFlag = iwThumbnail.AttributeFlag;
                        if (SingletonMonoBehaviour<ShareContentManager>.Instance.isGimmickEditMode)
                        {
                            if ( !SingletonMonoBehaviour<ShareContentManager>.Instance.IsExistGimmickSettingPopup )
                            {
                                SingletonMonoBehaviour<ShareContentManager>.Instance.CreateGimmickSettingPopup();
                            }
                        }
                        else
                        {
                            string pdfUrl = notify.GetPikeViewerPDFURL();
                            string[] splitWord = new[] { "gimmick_content/download/pdf/" };
                            // Splitting on the download path marker and keeping the last piece
                            // yields the trailing id, so ".../gimmick_content/download/pdf/abc"
                            // gives "abc". Without the marker, Split returns the whole URL as one
                            // piece, so guid becomes the full URL. Only a URL that ends exactly at
                            // the marker, or an empty URL, gives an empty guid.
                            string guid = pdfUrl.Split(splitWord, System.StringSplitOptions.None).Last();
                            // An empty guid leaves no document id to preview, so the plain web
                            // view is opened instead of the popup.
                            if (string.IsNullOrEmpty(guid))
                            {
                                LocalNotify_WildCard_OpenWebView(gimmick, notify);
                            }
                            else
                            {
                                // The lambda is stored in the field and passes that same field to
                                // OpenBrowser, so OpenBrowser receives the delegate instance that
                                // the second popup button runs.
                                callbackOpenWebviewAction_ = () => {
                                    SingletonMonoBehaviour<ShareContentManager>.Instance.OpenBrowser(callbackOpenWebviewAction_);
                                };
                                // First button: cancel label with an empty handler and the cancel
                                // sound name.
                                Common4ButtonPopup.Param okButtonParam1 = new Common4ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), () => {
                                }, true, "se_common_cancel");
                                // Second button: a purchase prompt label that runs the stored
                                // browser callback with the ok sound.
                                Common4ButtonPopup.Param okButtonParam2 = new Common4ButtonPopup.Param("BOOTHで購入する", callbackOpenWebviewAction_, true, "se_common_ok");
                                // Third button: a sample-reading label that opens the PDF through
                                // ShareContentManager by gimmick name and the extracted guid; the
                                // lambda captures iwThumbnail and guid from this case.
                                Common4ButtonPopup.Param okButtonParam3 = new Common4ButtonPopup.Param("サンプルを立ち読みする", () => {
                                    SingletonMonoBehaviour<ShareContentManager>.Instance.LocalNotify_WildCard_OpenPDF(iwThumbnail.GimmickName,guid);
                                }, true, "se_common_ok");
                                var popup = (Common4ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_4Button", true, false);
                                // No description text is passed, only the confirm title and the
                                // three button parameters.
                                popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), null, okButtonParam1, okButtonParam2,okButtonParam3);
                            }
                        }
                        break;
                    }
                // Types without a dedicated case fall back to CallPrescribed with the same cast.
                default:
                    CallPrescribed(gimmick, (IW_GimmickAction_LocalNotify)action);
                    break;
            }
        }

        /// <summary>
        /// Moves a schedule trigger among the receivers to a time derived from the action's Offset.
        /// </summary>
        private void
        ScheduleOffsetAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ScheduleOffset scheduleOffset = (IW_GimmickAction_ScheduleOffset)action;
            foreach (GameObject receiver in scheduleOffset.GetReceiver())
            {
                // Receivers that are null or lack an IW_GimmickTrigger_OnSchedule component are
                // skipped.
                if (receiver != null && receiver.TryGetComponent<IW_GimmickTrigger_OnSchedule>(out IW_GimmickTrigger_OnSchedule receiveScheduleTrigger))
                {
                    // An empty Target matches any schedule trigger; otherwise the trigger's title
                    // must equal Target exactly, as an ordinal string comparison.
                    if(scheduleOffset.Target == "" || scheduleOffset.Target == receiveScheduleTrigger.GetTitle())
                    {
                        // CalcAimTime combines the action's Offset with the trigger's GetMaxTime
                        // to produce the time that is broadcast or set.
                        float aimTime = CalcAimTime(scheduleOffset.Offset, receiveScheduleTrigger.GetMaxTime());
                        if (NeedCast(gimmick))
                        {
                            SendScheduleOffset(receiver, aimTime, (gimmick.CastType == IW_CastType.Cluster));
                        }
                        else
                        {
                            SetNowTime(receiver, aimTime);
                        }
                        // The break means at most one receiver is changed per action, even when
                        // several triggers would match.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a PDF display operation either to the single shared viewer held by the world's
        /// IW_PDFBank or, when no viewer is used, to each receiving IW_PDFDisplay separately.
        /// </summary>
        private void
        PDFDisplayAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            IW_GimmickAction_PDFDisplay pdfDisplay = (IW_GimmickAction_PDFDisplay)action;
            // Viewer mode needs the static world object and an IW_PDFBank under it; if either is
            // missing, nothing happens.
            if (pdfDisplay.IsUseViewer())
            {
                IW_PDFBank pdfBank = null;
                GameObject staticInWorld = GetStaticInWorld();
                if (staticInWorld != null)
                {
                    if ((pdfBank = staticInWorld.GetComponentInChildren<IW_PDFBank>()) != null)
                    {
                        bool changeFlag = false;

                        // In viewer mode the current displayed flag, page, PDF index and page
                        // count are read from the bank, not from the receivers.
                        bool nowDisplayed = pdfBank.IsDisplayed();
                        int nowPage = pdfBank.CurrentPage();
                        int nowPDF = pdfBank.CurrentPDF();
                        int maxPage = pdfBank.MaxPage();

                        bool changedDisplayed = false;
                        int changedPDFIndex = 0;
                        int changedPage = 0;
                        // Stays -1 when ListId is negative or no receiver has an IW_PDFDisplay,
                        // and is then passed to PDFOperation as the list index.
                        int registerBankIndex = -1;
                        IW_PDFDisplay registerDisplay = null;

                        if (pdfDisplay.ListId >= 0)
                        {
                            foreach (GameObject receiver in pdfDisplay.GetReceiver())
                            {
                                // Only the first receiver with an IW_PDFDisplay is used: it maps
                                // ListId to a bank index and is kept as the pair source for
                                // CopyFromPair.
                                if (receiver != null && receiver.TryGetComponent<IW_PDFDisplay>(out var receiveTrigger))
                                {
                                    registerBankIndex = receiveTrigger.GetBankIndex(pdfDisplay.ListId);
                                    registerDisplay = receiveTrigger;
                                    break;
                                }
                            }
                        }

                        // CopyFromPair mirrors the paired display: displayed is forced to true and
                        // the page and PDF index are taken from it. With no paired display,
                        // nothing is applied.
                        if (pdfDisplay.Operation == IW_PDFDisplay.Operation.CopyFromPair)
                        {
                            if (registerDisplay != null)
                            {
                                changedDisplayed = true;
                                changedPage = registerDisplay.CurrentPage();
                                changedPDFIndex = registerDisplay.CurrentPDF();
                                maxPage = registerDisplay.MaxPage();

                                changeFlag = true;
                            }
                        }
                        else
                        {
                            // Other operations are computed by PDFOperation from the bank's
                            // current state; it fills the ref outputs, and its return value
                            // decides whether anything is applied.
                            changeFlag = PDFOperation(pdfDisplay.Operation, nowDisplayed, nowPage, nowPDF, maxPage, registerBankIndex, pdfDisplay.Page,
                                                        ref changedDisplayed, ref changedPage, ref changedPDFIndex);
                        }

                        if (changeFlag)
                        {
                            if (NeedCast(gimmick))
                            {
                                // The change targets the bank's ViewerReceiver with
                                // ViewerType.OldViewer, whichever receiver supplied the pair or
                                // list index.
                                SendPDFDisplay(pdfBank.ViewerReceiver, changedDisplayed, changedPDFIndex, changedPage, ViewerType.OldViewer, (gimmick.CastType == IW_CastType.Cluster));
                            }
                            else
                            {
                                SetPDFDisplay(pdfBank.ViewerReceiver, changedDisplayed, changedPDFIndex, changedPage, ViewerType.OldViewer, true);
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-viewer mode updates every receiver that has an IW_PDFDisplay independently,
                // each from its own current state, with ListId passed straight through as the list
                // index.
                foreach (GameObject receiver in pdfDisplay.GetReceiver())
                {
                    if (receiver != null && receiver.TryGetComponent<IW_PDFDisplay>(out var receivePDFDisplay))
                    {
                        bool nowDisplayed = receivePDFDisplay.IsDisplayed();
                        int nowPage = receivePDFDisplay.CurrentPage();
                        int nowPDF = receivePDFDisplay.CurrentPDF();
                        int maxPage = receivePDFDisplay.MaxPage();

                        bool changedDisplayed = false;
                        int changedPDFIndex = 0;
                        int changedPage = 0;

                        if (PDFOperation(pdfDisplay.Operation, nowDisplayed, nowPage, nowPDF, maxPage, pdfDisplay.ListId, pdfDisplay.Page,
                                            ref changedDisplayed, ref changedPage, ref changedPDFIndex))
                        {
                            if (NeedCast(gimmick))
                            {
                                // Here the receiver itself is the target and ViewerType.None is
                                // used, in contrast to the OldViewer path above.
                                SendPDFDisplay(receiver, changedDisplayed, changedPDFIndex, changedPage, ViewerType.None, (gimmick.CastType == IW_CastType.Cluster));
                            }
                            else
                            {
                                SetPDFDisplay(receiver, changedDisplayed, changedPDFIndex, changedPage, ViewerType.None, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the action's TemporaryArray to each receiver, but only when NeedCast is true; when
        /// it is false, the loop runs and nothing is sent or set.
        /// </summary>
        private void
        ValueStoretAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            IW_GimmickAction_ValueStore valueStore = (IW_GimmickAction_ValueStore)action;
            foreach (GameObject receiver in valueStore.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    SendValue(receiver, valueStore.TemporaryArray, (gimmick.CastType == IW_CastType.Cluster));
                }
            }
        }

        /// <summary>
        /// Starts a color fade on each receiver over an absolute time window, passing the same
        /// Type, FromColor and ToColor to both the networked and the local path.
        /// </summary>
        private void
        FadeColorAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            IW_GimmickAction_FadeColor fream_fade = (IW_GimmickAction_FadeColor)action;
            foreach (GameObject receiver in fream_fade.GetReceiver())
            {
                // The start is IWTime.CurrentTime, read again for each receiver, and the end is
                // the start plus Time; with the clock at 100.0 and Time 2, the window runs from
                // 100.0 to 102.0.
                double curTime = IWTime.CurrentTime;
                if (NeedCast(gimmick))
                {
                    SendFadeColor(receiver, fream_fade.Type, fream_fade.FromColor, fream_fade.ToColor, curTime, curTime + fream_fade.Time, (gimmick.CastType == IW_CastType.Cluster));
                }
                else
                {
                    SetFadeColor(receiver, fream_fade.Type, fream_fade.FromColor, fream_fade.ToColor, curTime, curTime + fream_fade.Time);
                }
            }
        }

        /// <summary>
        /// Applies a texture from the world's IW_TextureBank, chosen by index, to each receiver.
        /// </summary>
        private void
        SetTextureAction(
            IW_GimmickBase gimmick,
            IW_GimmickActionCluster action)
        {
            IW_GimmickAction_SetTexture setTexture = (IW_GimmickAction_SetTexture)action;
            GameObject staticInWorld = GetStaticInWorld();
            // Without the static world object or its bank, the method returns before touching any
            // receiver, so the networked path is skipped as well.
            if (staticInWorld == null)
            {
                return;
            }

            IW_TextureBank bank = staticInWorld.GetComponent<IW_TextureBank>();
            if (bank == null)
            {
                return;
            }
            foreach (GameObject receiver in setTexture.GetReceiver())
            {
                if (NeedCast(gimmick))
                {
                    // The network message carries only BankIndex, while the local path resolves
                    // the actual texture from the bank here.
                    SendTextureIndex(receiver, setTexture.BankIndex, (gimmick.CastType == IW_CastType.Cluster));
                }
                else
                {
                    SetTexture(receiver, bank.GetTexture(setTexture.BankIndex));
                }
            }
        }
    }
}
