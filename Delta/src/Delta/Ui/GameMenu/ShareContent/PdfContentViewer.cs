/*
 * Renders one page of a PDF document to a texture and shows it on a UI Image, with paging, stepped
 * zoom, drag panning, a click pointer, and optional sharing and saving. Initialize must run first:
 * it stores the page, screen and pointer parameter objects, creates the resource lists, and then
 * calls SetupUI and SetPDFImage. Every user action changes those shared parameter objects and then
 * raises isOnClicked_ with a zeroed timer. While sharing is active, Update sends the current
 * parameters through ShareContentManager once that timer passes targetTimer_. Each sprite and
 * texture that is rendered is tracked and destroyed before the next page is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using Paroxe.PdfRenderer;

using IwSdk.Component.Gimmick.Gadget;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.Title;
using Delta.VtClient;



namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// PDFのビューワー
    /// </summary>
    public class PdfContentViewer : MonoBehaviour
    {
        /// <summary>
        /// Seconds, compared with summed Time.deltaTime, and used twice: as the quiet period after
        /// the last action before Update sends parameters, and as the window in which a second
        /// click counts as a double-click in ClickIntervalTime.
        /// </summary>
        [SerializeField] private float targetTimer_ = default;
        [SerializeField] private UiColliderCallbacker callbackerClose_ = default;
        [SerializeField] private UiColliderCallbacker callbackerPrev_ = default;
        [SerializeField] private UiColliderCallbacker callbackerNext_ = default;
        [SerializeField] private UiColliderCallbacker callbackerScalePlus_ = default;
        [SerializeField] private UiColliderCallbacker callbackerScaleMinus_ = default;
        [SerializeField] private UiColliderCallbacker callbackerShareStart_ = default;
        [SerializeField] private UiColliderCallbacker callbackerShareStop_ = default;
        [SerializeField] private UiColliderCallbacker callbackerDownload_ = default;
        [SerializeField] private Text curPageText = default;
        [SerializeField] private Text maxPageText = default;
        [SerializeField] private Text curScaleText = default;
        [SerializeField] private Text shareTitleText_ = default;
        [SerializeField] private Image screen_ = default;
        [SerializeField] private Image eventTrriggerArea_ = default;
        /// <summary>
        /// Zoom steps that the plus and minus buttons walk through by index. The current scale is
        /// found with an exact float match, so for a list {0.5, 1, 1.5, 2} and scale 1, plus gives
        /// 1.5 and minus gives 0.5.
        /// </summary>
        [SerializeField] private List<float> scaleValueList = default;
        [SerializeField] private RectTransform rayPointerRectTransform_ = default;
        [SerializeField] private RectTransform rayPointerDrawAreaRectTransform_ = default;
        [SerializeField] private GameObject shareFrame_ = default;
        [SerializeField] private GameObject shareTitle_ = default;
        [SerializeField] private GameObject plauerMenu_ = default;

        private ScreenParam curScreenParam_ = default;
        private MouseInputParam curMouseInputParam_ = default;
        private RayPointerParam curRayPointerParam_ = default;
        /// <summary>
        /// Held by reference, so prev and next change pageId on the caller's PdfParam object
        /// itself.
        /// </summary>
        private PdfParam curWatchPdfParam_ = default;
        private Action parentCloseAction_ = default;
        /// <summary>
        /// These two lists hold the sprite and texture made by SetPDFImage, so UnloadResources can
        /// destroy them before the next render.
        /// </summary>
        private List<Sprite> createSpriteList_ = default;
        private List<Texture2D> createTexture2DList_ = default;
        private uiType curUiType_ = default;
        /// <summary>
        /// Time since the last action that queued a send. It only advances in Update while sharing
        /// is active.
        /// </summary>
        private float pressedTimer_ = 0.0f;
        /// <summary>
        /// Set during a drag so that OnPointerClick ignores input while a drag is in progress. It
        /// is cleared again in OnEndDrag.
        /// </summary>
        private bool isDrag_ = false;
        /// <summary>
        /// A send is pending. Update clears it after sending, so a burst of presses produces a
        /// single send.
        /// </summary>
        private bool isOnClicked_ = false;
        /// <summary>
        /// True between a first click and the end of the double-click window. A second click clears
        /// it, which stops the waiting coroutine before it runs the single-click action.
        /// </summary>
        private bool isOnPointerClicked_ = false;

        /// <summary>
        /// モード
        /// </summary>
        public enum uiType
        {
            None = 0,       // なし
            Host,           // ホスト
            General,        // 一般
            Sharing,        // 共有中
        }

        /// <summary>
        /// PDFパラメータ
        /// </summary>
        public class PdfParam
        {
            public PDFDocument document = default;
            public int bankId = default;
            public int pageId = default;

            public PdfParam(PDFDocument doc, int bankIdx, int pageIdx)
            {
                document = doc;
                bankId = bankIdx;
                pageId = pageIdx;
            }
        }

        /// <summary>
        /// 画面パラメータ
        /// </summary>
        public class ScreenParam
        {
            public static readonly float SCREEN_DEFAULT_SCALE_ = 1.0f;
            public static readonly Vector3 SCREEN_DEFAULT_POSITION_ = new Vector3(0.0f, 0.0f, 0.0f);

            public Vector2 position = default;
            public float scale = default;

            public ScreenParam(Vector2 posValue, float scaleValue)
            {
                position = posValue;
                scale = scaleValue;
            }
        }

        /// <summary>
        /// マウス入力パラメータ
        /// </summary>
        public class MouseInputParam
        {
            /// <summary>
            /// Screen-space mouse positions. A drag moves the page by the difference between these
            /// two, frame by frame.
            /// </summary>
            public Vector2 lastPosition = default;
            public Vector2 curPosition = default;
        }

        /// <summary>
        /// レイポインターパラメータ
        /// </summary>
        public class RayPointerParam
        {
            /// <summary>
            /// Used together with hiding the pointer object whenever the pointer is reset or
            /// cleared by a double-click.
            /// </summary>
            public static readonly Vector2 POINTER_DEFAULT_POSITION_ = new Vector2(-32.0f, -32.0f);

            public Vector2 position = default;

            public RayPointerParam(Vector2 posValue)
            {
                position = posValue;
            }
        }

        //--------------------------------------
        #region プロパティ
        /// <summary>
        /// 画面パラメータのセット
        /// </summary>
        public ScreenParam curScreenParam
        {
            // Only swaps the reference. Nothing on screen changes until code that reads
            // curScreenParam_ runs, such as SetPDFImage or a drag.
            set
            {
                curScreenParam_ = value;
            }
        }

        /// <summary>
        /// レイポインターパラメータのセット
        /// </summary>
        public RayPointerParam curRayPointerParam
        {
            // Only swaps the reference. The pointer object is not moved or shown until
            // RayPointerPosUpdate or a reset runs.
            set
            {
                curRayPointerParam_ = value;
            }
        }
        #endregion


        //--------------------------------------
        #region 初期化

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="uiType">UIモード</param>
        /// <param name="pdfParam">PDFパラメータ</param>
        /// <param name="screenParam">画面パラメータ</param>
        /// <param name="rayPointerParam">レイポインターパラメータ</param>
        /// <param name="closeAction">閉じる</param>
        public void Initialize(uiType uiType, PdfParam pdfParam, ScreenParam screenParam, RayPointerParam rayPointerParam, Action closeAction = null)
        {
            // 内部パラメータの初期化
            isDrag_ = false;
            isOnClicked_ = false;
            isOnPointerClicked_ = false;
            pressedTimer_ = 0.0f;
            // The lists must exist before SetPDFImage runs below, because its UnloadResources call
            // iterates them.
            createSpriteList_ = new List<Sprite>();
            createTexture2DList_ = new List<Texture2D>();

            // SetupUI reads these parameter fields, so they are assigned before it is called.
            curWatchPdfParam_ = pdfParam;
            curScreenParam_ = screenParam;
            curMouseInputParam_ = new MouseInputParam();
            curRayPointerParam_ = rayPointerParam;
            parentCloseAction_ = closeAction;
            curUiType_ = uiType;

            // UIの設定
            SetupUI(curUiType_);

            // PDF画像の設定
            RayPointerPosUpdate(curRayPointerParam_.position);
            // The pointer is activated at the stored position first, even when that position is
            // the default. The page is then rendered with the given screen parameters.
            SetPDFImage(curWatchPdfParam_, curScreenParam_);
        }

        /// <summary>
        /// 画面セットアップ
        /// </summary>
        public void SetupUI(uiType uiType)
        {
            // ボタンに処理を登録
            callbackerClose_.Callback = OnClickedClose;
            // Handlers are assigned with =, so calling SetupUI again re-binds each button to the
            // same method.
            callbackerPrev_.Callback = OnClickedPrev;
            callbackerNext_.Callback = OnClickedNext;
            callbackerScalePlus_.Callback = OnClickedScalePlus;
            callbackerScaleMinus_.Callback = OnClickedScaleMinus;
            callbackerShareStart_.Callback = OnClickedShareStart;
            callbackerShareStop_.Callback = OnClickedShareStop;
            callbackerDownload_.Callback = OnClickedDownload;

            // UI上の表示を設定
            // save可能なPDFのみ表示させる
            if (IW_Bridge.Instance.BridgeGimmick.pdfEmbededList[curWatchPdfParam_.bankId].isSaveOK_)
                callbackerDownload_.gameObject.SetActive(true);
            else
                callbackerDownload_.gameObject.SetActive(false);


            // None matches no case and leaves the objects as they are. Host shows the full menu.
            // General hides both share buttons. Sharing shows the frame and title, then the menu
            // only if this client hosts the share.
            switch (uiType)
            {
                case uiType.Host:
                    {
                        // UIの表示切り替え
                        plauerMenu_.SetActive(true);

                        // パラメータの表示
                        curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                        // pageId is zero-based, so page index 0 of a 12-page document shows "1"
                        // over "12".
                        maxPageText.text = (curWatchPdfParam_.document.GetPageCount()).ToString();
                        // The scale becomes a percentage, so for example 1.5 shows as "150%".
                        curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";

                        // レイキャストをオン
                        eventTrriggerArea_.raycastTarget = true;
                    }
                    break;

                case uiType.General:
                    {
                        // UIの表示切り替え
                        plauerMenu_.SetActive(true);
                        callbackerShareStart_.gameObject.SetActive(false);
                        callbackerShareStop_.gameObject.SetActive(false);

                        // パラメータの表示
                        curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                        maxPageText.text = (curWatchPdfParam_.document.GetPageCount()).ToString();
                        curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";

                        // レイキャストをオン
                        eventTrriggerArea_.raycastTarget = true;
                    }
                    break;

                case uiType.Sharing:
                    {
                        // UIの表示切り替え
                        shareFrame_.SetActive(true);
                        shareTitle_.SetActive(true);
                        if (ShareContentManager.Instance.IsShareHostByMySelf())
                        {
                            plauerMenu_.SetActive(true);
                            // Only the start button is hidden here, so the stop button keeps
                            // whatever state it already has.
                            callbackerShareStart_.gameObject.SetActive(false);

                            // パラメータの表示
                            curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                            maxPageText.text = (curWatchPdfParam_.document.GetPageCount()).ToString();
                            curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";

                            // レイキャストをオン
                            eventTrriggerArea_.raycastTarget = true;
                        }
                        else
                        {
                            // A viewer who is not the host gets no menu, and raycastTarget is
                            // turned off, so the trigger area stops receiving UI pointer raycasts.
                            plauerMenu_.SetActive(false);

                            // 共有タイトルの切り替え
                            var hostUserName = RoomInfoManager.Instance.GetRoomUserinfo(ShareContentManager.Instance.hostUUID).name;
                            shareTitleText_.text = "{0}資料共有中";
                            // The template's {0} is replaced with the host name read above.
                            shareTitleText_.text = String.Format(shareTitleText_.text, hostUserName);

                            // レイキャストをオフ
                            eventTrriggerArea_.raycastTarget = false;
                        }
                    }
                    break;
            }
        }

        #endregion

        //--------------------------------------
        #region 更新系

        /// <summary>
        /// 更新処理
        /// </summary>
        public void Update()
        {
            // When not sharing, a pending isOnClicked_ stays set and its timer pauses. It is acted
            // on once sharing is active.
            if (ShareContentManager.Instance.IsSharing())
            {
                // 押し続けリクエストの判定
                if (isOnClicked_)
                {
                    pressedTimer_ += Time.deltaTime;
                    // This is a debounce. With targetTimer_ at 0.5, a press at t=0 and another at
                    // t=0.3 reset the timer, so one send happens at about t=0.8.
                    if (pressedTimer_ > targetTimer_)
                    {
                        if (isOnClicked_)
                        {
                            // The parameter objects are sent as they are at this moment, with an
                            // empty completion callback.
                            ShareContentManager.Instance.SendParamPDFContent(
                            curWatchPdfParam_, curScreenParam_, curRayPointerParam_, () => { });
                            isOnClicked_ = false;
                            pressedTimer_ = 0.0f;
                        }
                    }
                }
            }
        }
        #endregion

        //--------------------------------------
        #region ボタン処理

        /// <summary>
        /// Closeボタンが押されときの処理
        /// </summary>
        public void OnClickedClose()
        {
            // 共有中であったら警告を発してから閉じる
            if (ShareContentManager.Instance.IsSharing() &&
                ShareContentManager.Instance.IsShareHostByMySelf() &&
                curUiType_ == uiType.Sharing)
            {
                // Shown only when this client hosts an active share in Sharing mode. The first
                // button closes the popup and then runs OnClickedShareStop, which asks for
                // confirmation again. The middle button does nothing. The last button closes the
                // viewer without stopping the share.
                var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button2") as Common3ButtonPopup;
                popup.Initialize(
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_1"),
                    Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_2"),
                    new Common3ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_4"),
                        () =>
                        {
                            popup.Close(() =>
                            {
                                OnClickedShareStop();
                            });
                        },
                        false,
                        "se_common_ok",
                        -1.0f
                    ),
                    new Common3ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                        () =>
                        {
                            // 何もせず
                        },
                        true,
                        "se_common_ok",
                        -1.0f
                    ),
                    new Common3ButtonPopup.Param(
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_pdfcontentviewer_1_3"),
                        () =>
                        {
                            popup.Close(() =>
                            {
                                if (parentCloseAction_ != null)
                                {
                                    parentCloseAction_();
                                }
                            });
                        },
                        false,
                        "se_common_cancel",
                        -1.0f
                    )
                );
            }
            else
            {
                // In every other case the viewer closes at once through the caller's action, if
                // one was given.
                if (parentCloseAction_ != null)
                {
                    parentCloseAction_();
                }
            }
        }

        /// <summary>
        /// ◁ボタンが押されときの処理
        /// </summary>
        public void OnClickedPrev()
        {
            // Without a document there is no page to move to.
            if (curWatchPdfParam_.document == null)
            {
                // 表示していない場合は処理を行わない
                return;
            }

            // Pan, zoom and pointer are reset on every press, even on the first page where pageId
            // does not change. A send is still queued.
            ResetScreenParam();
            ResetRayPointerParam();

            // Lower bound: at pageId 0 the page stays and nothing is re-rendered.
            if (curWatchPdfParam_.pageId > 0)
            {
                curWatchPdfParam_.pageId--;
                curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                SetPDFImage(curWatchPdfParam_, curScreenParam_);
            }

            // 押し続けリクエスト
            isOnClicked_ = true;
            // Restarting the timer pushes the send back until presses stop for targetTimer_.
            pressedTimer_ = 0.0f;
        }

        /// <summary>
        /// ▷ボタンが押されときの処理
        /// </summary>
        public void OnClickedNext()
        {
            if (curWatchPdfParam_.document == null)
            {
                // 表示していない場合は処理を行わない
                return;
            }

            ResetScreenParam();
            ResetRayPointerParam();

            // Upper bound: for a 10-page document, pageId stops at 9.
            if (curWatchPdfParam_.pageId < curWatchPdfParam_.document.GetPageCount() - 1)
            {
                curWatchPdfParam_.pageId++;
                curPageText.text = (curWatchPdfParam_.pageId + 1).ToString();
                SetPDFImage(curWatchPdfParam_, curScreenParam_);
            }

            // 押し続けリクエスト
            isOnClicked_ = true;
            pressedTimer_ = 0.0f;
        }

        /// <summary>
        /// +ボタンが押されときの処理
        /// </summary>
        public void OnClickedScalePlus()
        {
            // If the scale is not in the list, IndexOf gives -1, and plus moves to the first
            // entry.
            var index = scaleValueList.IndexOf(curScreenParam_.scale);
            if (index < scaleValueList.Count - 1)
            {
                curScreenParam_.scale = scaleValueList[index + 1];
                // Only the transform is scaled. The page is not re-rendered, so the texture keeps
                // its 1024-pixel height.
                screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1);
                curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";
            }

            // The pointer is hidden and reset on every zoom press, even when the scale is already
            // at an end of the list.
            ResetRayPointerParam();

            // 押し続けリクエスト
            isOnClicked_ = true;
            pressedTimer_ = 0.0f;
        }

        /// <summary>
        /// -ボタンが押されときの処理
        /// </summary>
        public void OnClickedScaleMinus()
        {
            // If the scale is not in the list, the index is -1 and nothing changes. At index 0
            // nothing changes either.
            var index = scaleValueList.IndexOf(curScreenParam_.scale);
            if (index > 0)
            {
                curScreenParam_.scale = scaleValueList[index - 1];
                screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1);
                curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";
            }

            ResetRayPointerParam();

            // 押し続けリクエスト
            isOnClicked_ = true;
            pressedTimer_ = 0.0f;
        }

        /// <summary>
        /// 共有開始ボタンが押されたときの処理
        /// </summary>
        public void OnClickedShareStart()
        {
            // The first confirmation only asks. The real work is the status request made when the
            // confirm button is chosen.
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
            popup.Initialize("資料共有の開始", "資料共有を開始しますか？", new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_5"), () =>
            {
                var curWatchGimmickName = ShareContentManager.Instance.curWatchGimmickName;
                ulong roomId = RoomInfoManager.Instance.roomInfo.roomId;
                // Convert.ToInt32 throws OverflowException if the ulong room id is above
                // int.MaxValue.
                var requestData = GimmickContentSharePdfStatusContainer.GetRequestData(Convert.ToInt32(roomId), curWatchGimmickName);
                WebRequestManager.Instance.StartRequest(
                    GimmickContentSharePdfStatusContainer.URL,
                    WebRequestManager.ReceiveType.Json, (WWWForm)requestData,
                    () =>
                    {
                        // The response is read from WebRequestManager's shared JsonText. Any
                        // result other than "OK" ends the flow silently.
                        GimmickContentSharePdfStatusResponse res = GimmickContentSharePdfStatusContainer.GetResponse(WebRequestManager.Instance.JsonText);
                        if (res.__bas.result == "OK") {
                            // Read once here and captured by both start paths below.
                            string myuUuid = UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
                            // Status 1 opens a second confirmation. Its confirm calls the stop
                            // endpoint with the same request data, and only after an "OK" stop
                            // does it start this share. Any other status starts the share
                            // directly.
                            if (res.__dat.status == 1)
                            {
                                var popupRestart = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
                                popupRestart.Initialize("展示資料の共有を更新", "メンバーが資料共有を行っています。\n現在の共有を更新しますか。", new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentsmanager_1_3"), () =>
                                {
                                    WebRequestManager.Instance.StartRequest(
                                        GimmickContentSharePdfStopContainer.URL,
                                        WebRequestManager.ReceiveType.Json, (WWWForm)requestData,
                                        () =>
                                        {
                                            GimmickContentSharePdfStopResponse stopRes = GimmickContentSharePdfStopContainer.GetResponse(WebRequestManager.Instance.JsonText);
                                            if (stopRes.__bas.result == "OK") {
                                                // The Unity object null check skips this if the
                                                // restart notice is missing or already destroyed.
                                                if (ShareContentManager.Instance.shareRestartInfo)
                                                {
                                                    ShareContentManager.Instance.shareRestartInfo.Close();
                                                }
                                                ShareContentManager.Instance.SendStartSharePDFContent(
                                                    myuUuid,
                                                    curWatchPdfParam_, curScreenParam_, curRayPointerParam_,
                                                    () =>
                                                    {
                                                        // Only these fields and objects change on success.
                                                        // SetupUI is not re-run, so the menu keeps its
                                                        // current state.
                                                        curUiType_ = uiType.Sharing;
                                                        callbackerShareStart_.gameObject.SetActive(false);
                                                        // UIの表示切り替え
                                                        shareFrame_.SetActive(true);
                                                        shareTitle_.SetActive(true);
                                                    });
                                            }
                                        });
                                }, true, "")
                                , new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), distancefromFront: 2000);
                            }
                            else
                            {
                                ShareContentManager.Instance.SendStartSharePDFContent(
                                    myuUuid,
                                    curWatchPdfParam_, curScreenParam_, curRayPointerParam_,
                                    () =>
                                    {
                                        curUiType_ = uiType.Sharing;
                                        callbackerShareStart_.gameObject.SetActive(false);
                                        // UIの表示切り替え
                                        shareFrame_.SetActive(true);
                                        shareTitle_.SetActive(true);
                                    });
                            }
                        }
                    });
            }, true, ""), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), distancefromFront: 2000);
        }

        /// <summary>
        /// 共有終了ボタンが押されたときの処理
        /// </summary>
        public void OnClickedShareStop()
        {
            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_2Button") as Common2ButtonPopup;
            popup.Initialize("展示資料の共有を停止", "資料共有を停止しますか？", new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupsharecontents_1_8"), () =>
            {
                // The stop is sent with no callback, and the viewer closes right away without
                // waiting for a reply.
                ShareContentManager.Instance.SendStopSharePDFContent(null);

                if (parentCloseAction_ != null)
                {
                    parentCloseAction_();
                }
            }, true, ""), new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""), distancefromFront: 2000);
        }

        /// <summary>
        /// DLボタンが押されたときの処理
        /// </summary>
        public void OnClickedDownload()
        {
            // クラウドゲーミング版の場合は保存先の指定を無効化
            if (AppConfig.IsCloudGaming)
            {
                // On cloud gaming the save dialog is skipped.
                TitleUi.Disabled();
                return;
            }

            // PDFファイル名の取得
            var gimmickName = ShareContentManager.Instance.curWatchGimmickName;
            IW_PDFDisplay pdfDisplay = ShareContentManager.Instance.GetTargetPDFDisplay(gimmickName);
            int localIndex = pdfDisplay.BankIndexToLocalIndex(curWatchPdfParam_.bankId);
            // The save name and extension both come from the override name. For "plan.pdf", the
            // name is "plan.pdf" and the extension, with its dot stripped, is "pdf".
            string savePdfFilename = Path.GetFileName((pdfDisplay.GetOverrideName(localIndex)));
            string savePdfExtensions = Path.GetExtension(pdfDisplay.GetOverrideName(localIndex))?.Replace(".", "");

            // 初期パスの取得
            var defaultSavePath = "";
            // Windows starts in the application data folder, and macOS in the user's Downloads
            // folder. Other platforms pass an empty path.
            if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                defaultSavePath = Application.dataPath;
            }
            else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                // Backslashes are turned into forward slashes so the macOS path uses one separator
                // style.
                defaultSavePath = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads").Replace(@"\", @"/");
            }

            // ブラウザを起動して保存先の選択
            SFB.StandaloneFileBrowser.SaveFilePanelAsync(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_1"),
                defaultSavePath,
                savePdfFilename,
                savePdfExtensions,
                (string path) => { StartCoroutine(PDFDownloadCol(path)); }
            );
        }

        #endregion

        //--------------------------------------
        #region ドラッグ処理

        /// <summary>
        /// ドラッグが開始されたときの処理
        /// </summary>
        public void OnBeginDrag()
        {
            // Records the start point, so the first OnDrag delta is measured from where the drag
            // began.
            curMouseInputParam_.lastPosition = Input.mousePosition;
        }

        /// <summary>
        /// ドラッグ中の処理
        /// </summary>
        public void OnDrag()
        {
            // With no rendered page there is nothing to pan.
            if (screen_.sprite == null)
            {
                return;
            }

            curMouseInputParam_.curPosition = Input.mousePosition;
            // The mouse delta in screen pixels is added directly. A move from (100,200) to
            // (110,195) shifts the page by (10,-5).
            curScreenParam_.position.x += (curMouseInputParam_.curPosition.x - curMouseInputParam_.lastPosition.x);
            curScreenParam_.position.y += (curMouseInputParam_.curPosition.y - curMouseInputParam_.lastPosition.y);
            curMouseInputParam_.lastPosition = curMouseInputParam_.curPosition;

            // The Vector2 becomes a Vector3 with z = 0.
            screen_.rectTransform.localPosition = curScreenParam_.position;

            // ドラッグ状態にする
            isDrag_ = true;
        }

        /// <summary>
        /// ドラッグが終了されたときの処理
        /// </summary>
        public void OnEndDrag()
        {
            // ドラッグ状態を解除
            isDrag_ = false;

            // 押し続けリクエスト
            isOnClicked_ = true;
            // Releasing a drag queues a send of the new pan position.
            pressedTimer_ = 0.0f;
        }

        #endregion

        //--------------------------------------
        #region クリック処理

        /// <summary>
        /// クリックされたときに呼ばれます
        /// </summary>
        public void OnPointerClick()
        {
            // Only the sharing host places a pointer. Clicks during a drag or outside sharing are
            // ignored.
            if (isDrag_ || !ShareContentManager.Instance.IsSharing() || !ShareContentManager.Instance.IsShareHostByMySelf())
            {
                // 共有モードでなければ何も行わない
                return;
            }

            // 入力位置の取得
            curMouseInputParam_.lastPosition = Input.mousePosition;

            // ダブルクリックの判定
            if (!isOnPointerClicked_)
            {
                // The first click only arms the double-click window. The pointer moves after the
                // window ends if no second click arrives.
                isOnPointerClicked_ = true;

                // ダブルクリック判定用のコルーチン開始
                StartCoroutine(ClickIntervalTime(() =>
                {
                    // シングルクリックの処理
                    Vector2 convertInputPos = GetPointerPos(curMouseInputParam_.lastPosition);
                    // The click is converted from screen coordinates into the draw area's local
                    // space before the pointer is placed.
                    RayPointerPosUpdate(convertInputPos);

                    // 押し続けリクエスト
                    isOnClicked_ = true;
                    pressedTimer_ = 0.0f;
                }));
            }
            else
            {
                // ダブルクリックの場合はポインターの位置をリセット
                curRayPointerParam_.position = RayPointerParam.POINTER_DEFAULT_POSITION_;
                // A second click within the window hides the pointer and queues a send. Clearing
                // isOnPointerClicked_ ends the waiting coroutine without running the single-click
                // action.
                rayPointerRectTransform_.anchoredPosition = new Vector3(curRayPointerParam_.position.x, curRayPointerParam_.position.y, 0.0f);
                rayPointerRectTransform_.gameObject.SetActive(false);

                // 押し続けリクエスト
                isOnClicked_ = true;
                pressedTimer_ = 0.0f;

                // ダブルクリックの判定を無効にする
                isOnPointerClicked_ = false;
            }
        }

        /// <summary>
        /// 座標を指定した座標の変換を返します
        /// </summary>
        /// <param name="pos">Input.mousePositionで取得したワールド座標</param>
        public Vector2 GetPointerPos(Vector2 pos)
        {
            Vector2 convertPosition = new Vector2();
            // A null camera is the form Unity uses for a Screen Space Overlay canvas. The bool
            // result is ignored, so convertPosition is returned whatever it holds.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rayPointerDrawAreaRectTransform_, pos, null, out convertPosition);
            return convertPosition;
        }

        /// <summary>
        /// クリックされたときのポインターの描写位置を更新します
        /// </summary>
        public void RayPointerPosUpdate(Vector2 pos)
        {
            rayPointerRectTransform_.gameObject.SetActive(true);
            rayPointerRectTransform_.anchoredPosition = new Vector2(pos.x, pos.y);
            // The stored position is what Update sends, so it is kept in step with the drawn
            // pointer.
            curRayPointerParam_.position = pos;
        }

        #endregion

        //--------------------------------------
        #region PDF情報の反映

        /// <summary>
        /// PDFの画像を設定します
        /// </summary>
        public void SetPDFImage(PdfParam pdfParam, ScreenParam screenParam)
        {
            // 画面パラメータの変更
            if (screenParam != null)
            {
                // A null screenParam keeps the current zoom and pan for the new page.
                curScreenParam_ = screenParam;
            }

            // 不要なリソースを開放する
            UnloadResources();

            // PDFのサイズを取得して表示するページを作成
            var pdfPage = MakePDFTexture(pdfParam.document, pdfParam.pageId);
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            var pdfSprite = Sprite.Create(pdfPage, new Rect(0.0f, 0.0f, pdfPage.width, pdfPage.height), Vector2.zero);
            screen_.sprite = pdfSprite;
            // The stored scale and position are applied again, because the new sprite replaces the
            // old one.
            screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1.0f);
            screen_.rectTransform.localPosition = curScreenParam_.position;

            // 不要リソース開放用に登録
            createSpriteList_.Add(pdfSprite);
            // The new page is registered so the next SetPDFImage call destroys it.
            createTexture2DList_.Add(pdfPage);
        }

        /// <summary>
        /// PDFのページをTexture2Dに変換
        /// </summary>
        /// <param name="pdfDocument">ドキュメント</param>
        /// <param name="page">ページ番号</param>
        /// <returns></returns>
        private Texture2D MakePDFTexture(PDFDocument pdfDocument, int page)
        {
            Texture2D texture2D = null;
            // The page size gives the aspect ratio used for the texture width.
            Vector2 pageSize = pdfDocument.GetPageSize(page);

            using (PDFRenderer renderer = new PDFRenderer())
            {
                // The height is fixed at 1024 and the width follows the aspect ratio. A 595 x 842
                // page gives 595*1024/842 = 723.6, truncated to 723.
                int width = (int)((pageSize.x * 1024) / pageSize.y);
                // The texture outlives the renderer, which is disposed when the using block ends.
                texture2D = renderer.RenderPageToTexture(pdfDocument.GetPage(page), width, 1024);
                // Bilinear filtering and anisotropic level 8 soften the page when the zoom scales
                // it away from its native size.
                texture2D.filterMode = FilterMode.Bilinear;
                texture2D.anisoLevel = 8;
            }

            return texture2D;
        }

        /// <summary>
        /// リソースを破棄
        /// </summary>
        public void UnloadResources()
        {
            foreach (var sprite in createSpriteList_)
            {
                // Unity's Destroy takes effect at the end of the current frame, so the old sprite
                // can still be drawn this frame.
                Destroy(sprite);
            }
            foreach (var texture2D in createTexture2DList_)
            {
                Destroy(texture2D);
            }
            createSpriteList_.Clear();
            // The lists are cleared so already-destroyed objects are not destroyed again.
            createTexture2DList_.Clear();
        }

        #endregion

        //--------------------------------------
        #region ローカルメソッド

        /// <summary>
        /// 画面パラメータをリセット
        /// </summary>
        private void ResetScreenParam()
        {
            // The default is a Vector3 and is narrowed to the Vector2 field by dropping z.
            curScreenParam_.position = ScreenParam.SCREEN_DEFAULT_POSITION_;
            screen_.rectTransform.localPosition = curScreenParam_.position;
            curScreenParam_.scale = ScreenParam.SCREEN_DEFAULT_SCALE_;
            screen_.rectTransform.localScale = new Vector3(curScreenParam_.scale, curScreenParam_.scale, 1.0f);
            // The label shows "100%" for the default scale of 1.
            curScaleText.text = $"{(curScreenParam_.scale * 100.0f).ToString()}%";
        }

        /// <summary>
        /// レイポインターパラメータをリセット
        /// </summary>
        private void ResetRayPointerParam()
        {
            // This matches the double-click reset in OnPointerClick: default position and pointer
            // hidden.
            curRayPointerParam_.position = RayPointerParam.POINTER_DEFAULT_POSITION_;
            rayPointerRectTransform_.anchoredPosition = new Vector3(curRayPointerParam_.position.x, curRayPointerParam_.position.y, 0.0f);
            rayPointerRectTransform_.gameObject.SetActive(false);
        }

        /// <summary>
        /// ダブルクリック判定
        /// </summary>
        private IEnumerator ClickIntervalTime(UnityEngine.Events.UnityAction singleAction)
        {
            float times = 0.0f;

            // The loop also ends with no action if a second click clears the flag. With
            // targetTimer_ at 0.3, the single action runs about 0.3 s after the first click.
            while (isOnPointerClicked_)
            {
                times += Time.deltaTime;
                if (times < targetTimer_)
                {
                    yield return null;
                }
                else
                {
                    // The flag is cleared before the action runs, so the next click starts a fresh
                    // window.
                    isOnPointerClicked_ = false;
                    singleAction();
                    break;
                }
            }
        }

        /// <summary>
        /// PDFダウンロードの回送
        /// </summary>
        public IEnumerator PDFDownloadCol(string path)
        {
            // Waits one second before anything else, including before checking for a cancelled
            // save.
            yield return new WaitForSeconds(1.0f);

            // ファイル名と拡張子の分離
            if (path == "")
                yield break;                // キャンセルされていたら何もしない

            // The chosen path is split into a file name and a folder for the save call below.
            string filename = Path.GetFileName(path);
            string directory = Path.GetDirectoryName(path);

            // フルスクリーン表示中は保存した情報を区別する必要性があるので、フルスクリーン表示中かどうかを判定して情報を得る
            if (IW_Bridge.Instance.BridgeGimmick.pdfFull_current.display != null)
                IW_Bridge.Instance.BridgeGimmick.SaveCurrentFullScreenPDF(filename, directory);

            // ただのビューアで見た物を保存する
            else
                IW_Bridge.Instance.BridgeGimmick.SaveCurrentViewerPDF(filename, directory);

            // Polls each frame until no popup remains, or until the top popup is a
            // ShareContentPopup.
            while (true) {
                PopupBase popup = PopupManager.Instance.GetPopup() as PopupBase;
                if (popup == null) {
                    break;
                }
                if (popup.GetComponent<ShareContent.ShareContentPopup>()) {
                    break;
                }
                yield return null;
            }

            // The confirmation popup opens only after that wait has ended.
            var commonPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok").GetComponentInChildren<PopupCommonOk>();
            commonPopup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_2"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_3")
            );
        }

        #endregion
    }
}
