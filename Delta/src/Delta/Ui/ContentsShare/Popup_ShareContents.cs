/*
 * Displays one page of a PDF on an Image and lets the user page through it, zoom in fixed steps,
 * pan by dragging and, as the sharing host, place a pointer with a single click. Initialize stores
 * the bank, page, scale, image position and pointer position, SetupUI lays out the buttons for the
 * given UI_STATE, and then ShareContentsManager's pdfController draws the page. Every user change
 * sets isOnClicked and zeroes timer, and Update sends the current values with SendParamPDFContent
 * only once targetTimer has passed with no further change, so a burst of changes goes out as one
 * message. Pointer clicks wait the same targetTimer in a coroutine to tell a single click, which
 * places the pointer, from a second click, which hides it. The thumbnail button uploads the
 * current page image and applies it to the matching PDF displays.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.VtClient;
using Delta.VtClient.Gimmick;
using IwSdk.Component;
using IwSdk.Component.Gimmick.Gadget;
using System;
using System.Collections;
using System.Collections.Generic;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.ContentsShare
{
    /// <summary>
    /// The values Update sends are held in bankIdx, pageIdx, scrernScale, imagePosition and
    /// pointerPosition; every handler below edits these fields and then arms the delayed send.
    /// </summary>
    public class Popup_ShareContents : PopupBase
    {
        /// <summary>
        /// Chooses the layout that SetupUI applies; UI_STATE_MAX has no case there, so passing it
        /// only wires callbacks and sets docFileOperation.state_.
        /// </summary>
        public enum UI_STATE
        {
            UI_STATE_HOST = 0,
            UI_STATE_GUEST,
            UI_STATE_GUEST_SHARING,
            UI_STATE_GENERAL,
            UI_STATE_MAX
        }

        /// <summary>
        /// Filled by SetUITexts together with the names of TEXT_UI_POPUPSHARECONTENTS, so its
        /// entries pair with that enum's names.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPSHARECONTENTS))]
        private Text[] localizeTexts;          // ローカライズ テキスト

        /// <summary>
        /// Zoom steps in list order. The scale buttons find the current scale with IndexOf, which
        /// needs an exact float match; on no match IndexOf gives -1, so Plus jumps to the first
        /// entry and Minus does nothing.
        /// </summary>
        [SerializeField]
        private List<float> scaleValues = new List<float>();
        /// <summary>
        /// In the Life project host layout, the menu is widened by the share button only while its
        /// width is below this value.
        /// </summary>
        [SerializeField]
        private float defaultWidth;
        /// <summary>
        /// Seconds, used twice: as the quiet period before Update sends and as the window for a
        /// second pointer click in ClickIntervalTime.
        /// </summary>
        [SerializeField]
        private float targetTimer;

        /// <summary>
        /// The callbackers' Callback values are assigned in SetupUI.
        /// </summary>
        [SerializeField]
        private UiColliderCallbacker callBackerClose;
        [SerializeField]
        private UiColliderCallbacker callBackerNext;
        [SerializeField]
        private UiColliderCallbacker callBackerBack;
        [SerializeField]
        private UiColliderCallbacker callBackerShareStart;
        [SerializeField]
        private UiColliderCallbacker callBackerShareStop;
        [SerializeField]
        private UiColliderCallbacker callBackerScalePlus;
        [SerializeField]
        private UiColliderCallbacker callBackerScaleMinus;
        [SerializeField]
        private UiColliderCallbacker callBackerThumbnail;

        /// <summary>
        /// The rendered page; its localScale carries the zoom and its localPosition the pan offset.
        /// </summary>
        [SerializeField]
        private Image screen;                       // 表示用Image
        public Image screen_ { get { return screen; } }
        /// <summary>
        /// SetupUI turns its raycastTarget on for host and guest and off in the guest-sharing
        /// layout, so in that layout it stops catching pointer raycasts.
        /// </summary>
        [SerializeField]
        private Image eventTriggerArea;             // イベント用Image
        [SerializeField]
        private GameObject shareFrameObj;
        [SerializeField]
        private GameObject shareTitleAreaObj;

        /// <summary>
        /// Width of this menu is grown or shrunk by the share button's width in SetupUI.
        /// </summary>
        [SerializeField]
        private RectTransform playerMenuRect_;
        [SerializeField]
        private RectTransform pointerRect;
        /// <summary>
        /// Pointer positions are local points in this rectangle, converted from screen points by
        /// GetPointerPos.
        /// </summary>
        [SerializeField]
        private RectTransform pointerDrawAreaRect;
        [SerializeField]
        private Text shareTitleText;
        [SerializeField]
        private Text curPageText;
        [SerializeField]
        private Text maxPageText;
        [SerializeField]
        private Text scaleText;
        /// <summary>
        /// Gets the bank id and UI state, and has its download and upload buttons turned off while
        /// a share is shown.
        /// </summary>
        [SerializeField]
        private DocumentFileOperation docFileOperation;

        private PDFDocument document;
        private int pageIdx;
        private int bankIdx;

        /// <summary>
        /// Current zoom factor; 1 shows as 100 in scaleText.
        /// </summary>
        private float scrernScale;

        /// <summary>
        /// Time since the last change; once it passes targetTimer while isOnClicked is set, Update
        /// sends and clears both.
        /// </summary>
        private float timer;
        private bool isOnClicked;

        /// <summary>
        /// True only between OnDrag and OnEndDrag; OnPointerClick ignores clicks while it is set.
        /// </summary>
        private bool isDrag;
        /// <summary>
        /// True while a first pointer click waits in ClickIntervalTime for a possible second click.
        /// </summary>
        private bool isOnPointerClicked;
        /// <summary>
        /// Shared by drag and click: drag uses it as the previous mouse point, a click stores the
        /// click point in it.
        /// </summary>
        private Vector2 mouseLastPos;
        private Vector3 mouseCurrentPos;
        private Vector3 imagePosition;

        /// <summary>
        /// The pointer point that Update sends; the manager's default position is written here
        /// whenever the pointer is hidden.
        /// </summary>
        private Vector2 pointerPosition;

        private int counter;

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(PDFDocument pdfDocument, int bankId, int curPage, float scalevalue, Vector3 imgPos, Vector2 pointerPos, UI_STATE state, System.Action afterClose = null)
        {
            // Clears the delayed-send and drag flags, so nothing is sent after Initialize until
            // the user changes something.
            isOnClicked = false;
            timer = 0;
            isDrag = false;
            pointerPosition = new Vector2();

            // 銀行情報保存
            docFileOperation.bankId_ = bankId;

            // 現在のページ数
            pageIdx = curPage;
            bankIdx = bankId;
            // document has to be set before SetupUI, since SetPageText in the host and guest
            // branches reads its page count.
            document = pdfDocument;

            // スケール値取得
            scrernScale = scalevalue;

            // スクリーン位置情報取得
            imagePosition = imgPos;

            // ポインタ位置情報
            pointerPosition = pointerPos;

            afterCloseAnimationCallback = afterClose;

            SetupUI(state);

            // SetPointerPos always makes the pointer marker visible, even when pointerPos is the
            // default position.
            SetPointerPos(pointerPosition);
            // 現在ページのテクスチャを取得
            SingletonMonoBehaviour<ShareContentsManager>.Instance.pdfController.SetPDFImage(document, screen, pageIdx, scrernScale, imagePosition);
        }

        /// <summary>
        /// UI設定
        /// </summary>
        public void SetupUI(UI_STATE state)
        {
            // ローカライズ
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPSHARECONTENTS)));

            // Assignment replaces any earlier handler, so calling SetupUI again does not add a
            // second one.
            callBackerShareStart.Callback = new UnityAction(this.OnClickedShare);
            callBackerShareStop.Callback = new UnityAction(this.OnClickedStop);
            callBackerClose.Callback = new UnityAction(this.OnClickedClose);
            callBackerNext.Callback = new UnityAction(this.OnClickedNext);
            callBackerBack.Callback = new UnityAction(this.OnClickedBack);
            callBackerScalePlus.Callback = new UnityAction(this.OnClickedScalePlus);
            callBackerScaleMinus.Callback = new UnityAction(this.OnClickedScaleMinus);
            callBackerThumbnail.Callback = new UnityAction(this.OnClickedThumbnail);
            docFileOperation.state_ = state;

            switch (state)
            {
                // Host layout: thumbnail visibility depends on platform, the Life project adjusts
                // the share button by voice chat state, then the current share overrides both.
                case UI_STATE.UI_STATE_HOST:
                    {
                        // サムネイル表示判断
                        bool isPdfUrl = (Application.platform == RuntimePlatform.WindowsEditor 
                            || Application.platform == RuntimePlatform.WindowsPlayer
                            || Application.platform == RuntimePlatform.OSXEditor
                            || Application.platform == RuntimePlatform.OSXPlayer);
                        // Only Windows and macOS, editor or player, may show the thumbnail button,
                        // and then only if the manager reports it should be shown.
                        if (isPdfUrl)
                        {
                            bool isActiveThumbanil = SingletonMonoBehaviour<ShareContentsManager>.Instance.IsThumbnailByPDFDisplay();
                            callBackerThumbnail.gameObject.SetActive(isActiveThumbanil);
                        }
                        else
                        {
                            callBackerThumbnail.gameObject.SetActive(false);
                        }

                        // ライフプロジェクトは通話中→PDF開く場合はUI表示を初期化方式で行う
                        if (AppConfig.projectId == AppConfig.ProjectId.Life)
                        {
                            // Example with menu width 400, button width 80 and defaultWidth 480:
                            // Connected widens the menu to 480 and shows the share button;
                            // Disconnected shrinks it to 320 and hides the button; other states
                            // change neither.
                            RectTransform shareRect = callBackerShareStart.GetComponent<RectTransform>();
                            Rect rect = shareRect.rect;
                            Rect menuRect = playerMenuRect_.rect;

                            if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
                            {
                                if (menuRect.width < defaultWidth)
                                {
                                    playerMenuRect_.sizeDelta = new Vector2((menuRect.width + rect.width), menuRect.height);
                                }
                                callBackerShareStart.gameObject.SetActive(true);
                            }
                            else if(SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Disconnected)
                            {
                                playerMenuRect_.sizeDelta = new Vector2(menuRect.width - rect.width, menuRect.height);
                                callBackerShareStart.gameObject.SetActive(false);
                            }
                        }

                        // Share by this user: show frame, title and stop button and hide the rest.
                        // Share by someone else: hide frame and title and show start. With no
                        // share, the buttons stay as set above.
                        string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                        if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared && SingletonMonoBehaviour<ShareContentsManager>.Instance.hostUuid == myUuid)
                        {
                            shareFrameObj.SetActive(true);
                            shareTitleAreaObj.SetActive(true);
                            callBackerThumbnail.gameObject.SetActive(false);

                            callBackerShareStart.gameObject.SetActive(false);
                            callBackerShareStop.gameObject.SetActive(true);
                            docFileOperation.SetActiveDownloadBtn = false;
                            docFileOperation.SetActiveUploadBtn = false;
                        }
                        else if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared && SingletonMonoBehaviour<ShareContentsManager>.Instance.hostUuid != myUuid)
                        {
                            shareFrameObj.SetActive(false);
                            shareTitleAreaObj.SetActive(false);
                            callBackerThumbnail.gameObject.SetActive(false);

                            callBackerShareStart.gameObject.SetActive(true);
                            callBackerShareStop.gameObject.SetActive(false);
                            docFileOperation.SetActiveDownloadBtn = false;
                            docFileOperation.SetActiveUploadBtn = false;
                        }
                        
                        // scaleText puts scrernScale times 100 into the localized format, so 1.5
                        // becomes "150".
                        SetPageText(pageIdx);
                        shareTitleText.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_1");
                        string scaler = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_9");
                        scaleText.text = string.Format(scaler, (scrernScale * 100).ToString());
                        eventTriggerArea.raycastTarget = true;
                    }
                    break;
                // Guest layout shrinks the menu by the share button's sizeDelta width, for example
                // 400 minus 80 gives 320, and hides start, stop and thumbnail.
                case UI_STATE.UI_STATE_GUEST:
                    {
                        RectTransform shareRect = callBackerShareStart.GetComponent<RectTransform>();

                        Vector2 menuSize = new Vector2(playerMenuRect_.sizeDelta.x, playerMenuRect_.sizeDelta.y);
                        playerMenuRect_.sizeDelta = new Vector2(menuSize.x - shareRect.sizeDelta.x, menuSize.y);

                        callBackerShareStart.gameObject.SetActive(false);
                        callBackerShareStop.gameObject.SetActive(false);
                        callBackerThumbnail.gameObject.SetActive(false);

                        SetPageText(pageIdx);
                        string scaler = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_9");
                        scaleText.text = string.Format(scaler, (scrernScale * 100).ToString());
                        eventTriggerArea.raycastTarget = true;
                    }
                    break;
                // Guest-sharing layout hides the whole player menu; the share frame, title and
                // close button are shown only while a share is active.
                case UI_STATE.UI_STATE_GUEST_SHARING:
                    {
                        playerMenuRect_.gameObject.SetActive(false);
                        if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared) {
                            callBackerClose.gameObject.SetActive(true);

                            shareFrameObj.SetActive(true);
                            shareTitleAreaObj.SetActive(true);
                            callBackerThumbnail.gameObject.SetActive(false);

                            docFileOperation.SetActiveDownloadBtn = false;
                            docFileOperation.SetActiveUploadBtn = false;
                            
                            // The label's current text is used as the format string, so it needs a
                            // {0} placeholder for the host's name, and the result replaces that
                            // text.
                            string userName = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetRoomUserinfo(SingletonMonoBehaviour<ShareContentsManager>.Instance.hostUuid).name;
                            shareTitleText.text = string.Format(shareTitleText.text, userName);
                            eventTriggerArea.raycastTarget = false;
                        }
                        break;
                    }
                // General layout hides the menu, thumbnail and file operation object and leaves
                // the page and scale texts untouched.
                case UI_STATE.UI_STATE_GENERAL:
                    {
                        playerMenuRect_.gameObject.SetActive(false);
                        callBackerThumbnail.gameObject.SetActive(false);
                        docFileOperation.gameObject.SetActive(false);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        void Update()
        {
            // Example with targetTimer 0.5: Next at 0 s and again at 0.3 s resets timer, so the
            // single send happens on the first frame after 0.8 s.
            if(isOnClicked)
            {
                timer += Time.deltaTime;
                if(timer > targetTimer && isOnClicked)
                {
                    // The last argument is true when private voice chat is Connected and false
                    // when Disconnected; in any other state nothing is sent, yet the flag is still
                    // cleared below.
                    if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
                    {
                        SingletonMonoBehaviour<ShareContentsManager>.Instance.SendParamPDFContent(bankIdx, pageIdx, scrernScale, imagePosition, pointerPosition, true);
                    }
                    else if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Disconnected)
                    {
                        SingletonMonoBehaviour<ShareContentsManager>.Instance.SendParamPDFContent(bankIdx, pageIdx, scrernScale, imagePosition, pointerPosition, false);
                    }

                    isOnClicked = false;
                    timer = 0;
                }
            }
        }

        /// <summary>
        /// isPrivate is fixed when the button is pressed, while bank, page, scale, position and
        /// pointer are read only when the user confirms the dialog.
        /// </summary>
        private void OnClickedShare()
        {
            bool isPrivate = false;
            if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
            {
                isPrivate = true;
            }
            else if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Disconnected)
            {
                isPrivate = false;
            }
            Common2ButtonPopup popUp = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            popUp.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_3"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_4"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_5"), () =>
                    {
                        // The callback switches to the host-sharing layout only if the manager
                        // reports the share as active after the start request.
                        SingletonMonoBehaviour<ShareContentsManager>.Instance.SendStartPDFContent(() =>
                        {
                            if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared)
                            {
                                shareFrameObj.SetActive(true);
                                shareTitleAreaObj.SetActive(true);
                                callBackerThumbnail.gameObject.SetActive(false);

                                callBackerShareStart.gameObject.SetActive(false);
                                callBackerShareStop.gameObject.SetActive(true);
                                docFileOperation.SetActiveDownloadBtn = false;
                                docFileOperation.SetActiveUploadBtn = false;
                            }
                        }, bankIdx, pageIdx, scrernScale, imagePosition, pointerPosition, isPrivate);
                    },
                true),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true)
                );
        }

        /// <summary>
        /// When a share is active, ShareRestartView is called before closing; otherwise the popup
        /// just closes.
        /// </summary>
        private void OnClickedClose()
        {
            if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared)
            {
                SingletonMonoBehaviour<ShareContentsManager>.Instance.ShareRestartView();
                Close();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// On confirm, the share is stopped and the popup closed only if a share is still active;
        /// otherwise the popup stays open.
        /// </summary>
        private void OnClickedStop()
        {
            bool isPrivate = false;
            if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Connected)
            {
                isPrivate = true;
            }
            else if (SingletonMonoBehaviour<PrivateVoiceChatManager>.Instance.connectionState == ConnectionState.Disconnected)
            {
                isPrivate = false;
            }

            Common2ButtonPopup popUp = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            popUp.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_6"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_7"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_8"), () =>
                    {
                        if (SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared)
                        {
                            SingletonMonoBehaviour<ShareContentsManager>.Instance.StopSharePDFContent(isPrivate);
                            Close();
                        }
                    },

                true),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true)
                );
        }

        private void OnClickedNext()
        {
            // NextPage updates pageIdx through ref, so SetPageText must come after it; ResetParam
            // then returns zoom, pan and pointer to the manager's defaults.
            SingletonMonoBehaviour<ShareContentsManager>.Instance.pdfController.NextPage(bankIdx, screen, ref pageIdx, scrernScale, imagePosition);
            SetPageText(pageIdx);
            ResetParam();

            // Arms the delayed send so the new page and reset values reach others after
            // targetTimer.
            isOnClicked = true;
            timer = 0;
        }

        private void OnClickedBack()
        {
            SingletonMonoBehaviour<ShareContentsManager>.Instance.pdfController.PrevPage(bankIdx, screen, ref pageIdx, scrernScale, imagePosition);
            SetPageText(pageIdx);
            ResetParam();

            isOnClicked = true;
            timer = 0;
        }

        private void OnClickedScalePlus()
        {
            // Example with steps {0.5, 1, 1.5} and scale 1: index 1 moves to 1.5 and the text
            // shows 150; at 1.5 the scale stays as it is.
            int index = scaleValues.IndexOf(scrernScale);
            if (index < scaleValues.Count - 1)
            {
                scrernScale = scaleValues[index + 1];
                screen.rectTransform.localScale = new Vector3(scrernScale, scrernScale, 1);

                string scaler = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_9");
                scaleText.text = string.Format(scaler, (scrernScale * 100).ToString());
            }

            // ポインタ位置初期化
            pointerPosition = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_POINTER_DEFAULT_POSITION;
            pointerRect.anchoredPosition = new Vector2(pointerPosition.x, pointerPosition.y);
            pointerRect.gameObject.SetActive(false);

            isOnClicked = true;
            timer = 0;
        }

        private void OnClickedScaleMinus()
        {
            // At the first step, or when the scale is not in the list (index -1), the scale does
            // not change.
            int index = scaleValues.IndexOf(scrernScale);
            if (index > 0)
            {
                scrernScale = scaleValues[index - 1];
                screen.rectTransform.localScale = new Vector3(scrernScale, scrernScale, 1);

                string scaler = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_9");
                scaleText.text = string.Format(scaler, (scrernScale * 100).ToString());
            }

            // ポインタ位置初期化
            pointerPosition = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_POINTER_DEFAULT_POSITION;
            pointerRect.anchoredPosition = new Vector2(pointerPosition.x, pointerPosition.y);
            pointerRect.gameObject.SetActive(false);
            
            isOnClicked = true;
            timer = 0;
        }

        private void OnClickedThumbnail()
        {
            Common2ButtonPopup popUp = (Common2ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button", true, false);
            popUp.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_2_0"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_2_1"),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), () =>
                {
                    // Uses the PDF display the bridge holds as current, reading its file list and
                    // gimmick name.
                    List<string> fileUrl = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.FilePath;
                    ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
                    string gimmickName = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.GimmickName;
                    // The thumbnail is tied to the last file in the list, so three paths give file
                    // number 2.
                    int fileNumber = fileUrl.Count - 1;

                    // サムネイルのバイナリ化
                    byte[] byteArray = SingletonMonoBehaviour<ShareContentsManager>.Instance.pdfController.GetThumbnailImageBytes(document, pageIdx);
                    // Convert.ToInt32 throws OverflowException if roomId is above int.MaxValue.
                    BaseRequestData requestData = GimmickContentUploadPdfThumnailContainer.GetRequestData(Convert.ToInt32(roomId), gimmickName, fileNumber, pageIdx, byteArray);

                    // 画像テクスチャ変換
                    Texture2D thumbnailTex = new Texture2D(1, 1);
                    thumbnailTex.LoadImage(byteArray);

                    SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentUploadPdfThumnailContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)requestData
                    , () => {
                        // Only an "OK" result marks each display whose GimmickName matches as
                        // having a thumbnail, applies the texture and closes; any other result
                        // leaves the popup open.
                        if (GimmickContentUploadPdfThumnailContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText).__dat.result == "OK")
                        {
                            IW_BridgeGimmick bridge = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick;

                            foreach(IW_PDFDisplay dispay in bridge.pdfDisplayList)
                            {
                                if(dispay.GimmickName == gimmickName)
                                {
                                    dispay.IsUploadThumbnail = true;
                                    bridge.ApplyTextureMesh(thumbnailTex, dispay);
                                }
                            }

                            Close();
                        }
                    }
                    , (errCode, errRes) =>
                    {
                        // Only the error code is logged; the popup stays open.
                        Debug.LogError(string.Format("gimmick content upload pdf thumbnail API　ErrCode: {0}", errCode.ToString()));
                    });
                },
                true),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true)
                );
        }

        public void OnBeginDrag()
        {
            // Records the start point so OnDrag can add the mouse movement since the last frame.
            mouseLastPos = (Vector2)UnityEngine.Input.mousePosition;
        }

        public void OnDrag()
        {
            // No sprite means no page is shown yet, so dragging does nothing.
            if(screen.sprite == null)
            {
                return;
            }

            mouseCurrentPos = UnityEngine.Input.mousePosition;

            // Adds the mouse movement in screen pixels: from (100, 200) to (130, 190) moves the
            // image by +30 and -10.
            imagePosition.x += (mouseCurrentPos.x - mouseLastPos.x);
            imagePosition.y += (mouseCurrentPos.y - mouseLastPos.y);

            mouseLastPos = mouseCurrentPos;

            screen.rectTransform.localPosition = imagePosition;
            isDrag = true;
        }

        public void OnEndDrag()
        {
            isDrag = false;
            // Arms the delayed send once the drag ends, so intermediate positions are not sent.
            isOnClicked = true;
            timer = 0;
        }

        public void OnPointerClick()
        {
            var myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;

            // Only the sharing host places a pointer, and not while a drag is in progress.
            if (isDrag || SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared == false || SingletonMonoBehaviour<ShareContentsManager>.Instance.hostUuid != myUuid)
            {
                return;
            }

            mouseLastPos = UnityEngine.Input.mousePosition;
            // The first click starts the wait; a second click within targetTimer hides the
            // pointer, resets it to default and clears the flag, which ends the wait without
            // placing it.
            if(isOnPointerClicked == false)
            {
                isOnPointerClicked = true;
                StartCoroutine(ClickIntervalTime(() =>{
                    // The coroutine reads mouseLastPos when the wait ends, so the pointer goes to
                    // the last recorded mouse point.
                    SetPointerPos(GetPointerPos(mouseLastPos));
                    isOnClicked = true;
                    timer = 0;
                }));
            }
            else
            {
                pointerPosition = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_POINTER_DEFAULT_POSITION;
                pointerRect.anchoredPosition = new Vector2(pointerPosition.x, pointerPosition.y);
                pointerRect.gameObject.SetActive(false);

                isOnClicked = true;
                timer = 0;

                isOnPointerClicked = false;
            }
        }

        /// <summary>
        /// Example with targetTimer 0.3: if isOnPointerClicked is still set once 0.3 s have passed,
        /// it is cleared and singleAction runs; if it was cleared earlier, the loop ends without
        /// running it.
        /// </summary>
        private IEnumerator ClickIntervalTime(UnityAction singleAction)
        {
            float times = 0f;
            while (isOnPointerClicked == true)
            {
                times += Time.deltaTime;
                if (times < targetTimer)
                {
                    yield return null;
                }
                else
                {
                    isOnPointerClicked = false;
                    singleAction();
                    yield break;
                }
            }
        }

        public Vector2 GetPointerPos(Vector2 pos)
        {
            Vector2 pointerLocalPos = new Vector2();
            // Converts a screen point into pointerDrawAreaRect's local space without a camera; the
            // bool result of the call is not checked.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(pointerDrawAreaRect, pos, null, out pointerLocalPos);

            return pointerLocalPos;
        }

        public void SetPointerPos(Vector2 pos)
        {
            // Shows the marker and records the position that Update sends next.
            pointerRect.gameObject.SetActive(true);
            pointerRect.anchoredPosition = new Vector2(pos.x, pos.y);
            pointerPosition = pos;
        }

        public void SetPageText(int pageIdx)
        {
            // Pages are counted from 0 internally, so pageIdx 0 of a 12-page document shows "1"
            // and "12".
            curPageText.text = (pageIdx + 1).ToString();
            maxPageText.text = document.GetPageCount().ToString();
        }

        public void ResetParam()
        {
            // Sets scale, position and pointer back to the manager's defaults on screen, but does
            // not arm the send; its callers do that.
            scrernScale = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_SCREEN_DEFAULT_SCALE;
            screen.rectTransform.localScale = new Vector3(scrernScale, scrernScale, 1);
            string scaler = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_9");
            scaleText.text = string.Format(scaler, (scrernScale * 100).ToString());
            imagePosition = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_SCREEN_DEFAULT_POSITION;
            screen.rectTransform.localPosition = imagePosition;

            pointerPosition = SingletonMonoBehaviour<ShareContentsManager>.Instance.SHARECONTENTS_POINTER_DEFAULT_POSITION;
            pointerRect.anchoredPosition = new Vector2(pointerPosition.x, pointerPosition.y);
            pointerRect.gameObject.SetActive(false);
        }
    }
}
