/*
 * Controls the download and upload buttons for a PDF in a world PDF bank. At Start it checks the
 * full-screen PDF display, the platform, the sharing state and the user's staff grade to decide
 * which buttons may show, and SetupUI applies that to the configured button type. Download asks
 * for a save path in a native dialog and has the bridge gimmick write the full-screen or viewer
 * PDF there. Upload picks a local file, posts it to the upload web API and broadcasts the stored
 * path to other players. Both coroutines wait until no popup other than the share-contents one is
 * on top before showing their own, and bankId_ must be set before any click because both handlers
 * index the bank's PDF list with it.
 */
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.ContentsShare;
using Delta.Ui.GameMenu;
using Delta.Ui.Title;
using Delta.VtClient;
using IwSdk.Component.Gimmick.World;
using Paroxe.PdfRenderer;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class DocumentFileOperation : MonoBehaviour
    {
        #region enum
        /// <summary>
        /// MAX only marks the end of the values; SetupUI leaves visibility unchanged for it.
        /// </summary>
        public enum BUTTON_TYPE
        {
            BUTTON_TYPE_DOWNLOAD = 0,
            BUTTON_TYPE_UPLOAD,
            BUTTON_TYPE_DOWNLOADANDUPDATE,

            BUTTON_TYPE_MAX
        }
        #endregion

        #region シリアライズ

        // テキスト系
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_DOCUMENTFILEOPERATION))]
        private Text[] localizeTexts;

        [SerializeField]
        private UiColliderCallbacker callBackerDownload;

        [SerializeField]
        private UiColliderCallbacker callBackerUpload;

        /// <summary>
        /// Chosen in the Inspector and applied by Initialize at Start.
        /// </summary>
        [SerializeField]
        private BUTTON_TYPE buttonType;

        #endregion シリアライズ

        /// <summary>
        /// アップロードボタン有効
        /// </summary>
        public bool SetEnableUploadBtn
        {
            // Changes only whether the upload button can be pressed, unlike SetActiveUploadBtn,
            // which shows or hides it.
            set => callBackerUpload.gameObject.GetComponent<Button>().interactable = value;
        }

        /// <summary>
        /// ダウンロードボタン表示
        /// </summary>
        public bool SetActiveDownloadBtn
        {
            set => callBackerDownload.gameObject.SetActive(value);
        }

        /// <summary>
        /// アップロードボタン表示
        /// </summary>
        public bool SetActiveUploadBtn
        {
            set => callBackerUpload.gameObject.SetActive(value);
        }

        /// <summary>
        /// リソースファイルの状態（置かれる側）
        /// </summary>
        public Popup_ShareContents.UI_STATE state_
        {
            set => uiState = value;
        }

        /// <summary>
        /// バンク指定
        /// </summary>
        public int bankId_ { get => bankId; set => bankId = value; }

        /// <summary>
        /// PDFビューア指定
        /// </summary>
        public PDFViewer PdfViewer_ { set => pdfViewer = value; }

        #region 内部変数

        /// <summary>
        /// Visibility flags worked out once in Initialize and read by SetupUI; both default to
        /// hidden.
        /// </summary>
        bool isDownloadDisp = false;
        bool isUploadDisp = false;
        private Popup_ShareContents.UI_STATE uiState;
        /// <summary>
        /// Stays -1 until bankId_ is set; the click handlers use it as an index into the bank's PDF
        /// list.
        /// </summary>
        private int bankId = -1;
        private PDFViewer pdfViewer;

        #endregion 内部変数

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            // テキスト初期化
            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_DOCUMENTFILEOPERATION)));

            //フルスクリーンの表示中の場合取得する、表示中でない場合はダウンロードボタン非活性
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display != null)
            {
                // With no full-screen display, isDownloadDisp stays false and download remains
                // hidden.
                isDownloadDisp = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.IsSaveCurrentFullScreenPDFFOK();
            }

            //プラットフォームによる分岐
            switch (Application.platform)
            {
                // Upload is allowed only in the Windows and macOS editor or player, only while
                // nothing is shared, and only for the staff grades Master, Owner, Staff or
                // Exhibitor. Every other case, including a missing staff record, leaves upload
                // hidden.
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    // PCビルド
                    // 共有コンテンツが共有されていないとき表示する
                    if (!SingletonMonoBehaviour<ShareContentsManager>.Instance.isShared)
                    {
                        // スタッフ情報の取得
                        string characterId = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
                        StaffInfo staffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(characterId);

                        // スタッフ情報が取れている場合
                        if (staffInfo != null)
                        {
                            // アップロードは、管理者のみ
                            if (staffInfo.gradeId == StaffInfo.GradeId.Master ||
                                staffInfo.gradeId == StaffInfo.GradeId.Owner ||
                                staffInfo.gradeId == StaffInfo.GradeId.Staff ||
                                // (期間限定)出展者NPCのみ
                                staffInfo.gradeId == StaffInfo.GradeId.Exhibitor
                               )
                            {
                                isUploadDisp = true;
                            }
                            else
                            {
                                isUploadDisp = false;
                            }
                        }
                        // スタッフ情報が取れなかった場合
                        else
                        {
                            isUploadDisp = false;
                        }
                    }
                    else
                    {
                        isUploadDisp = false;
                    }
                    break;
                // 上記以外はアップロード不可
                default:
                    isUploadDisp = false;
                    break;
            }

            SetupUI(buttonType);
        }

        public void SetupUI(BUTTON_TYPE type)
        {
            // Callbacks are reassigned on every call, so calling again with another type changes
            // only visibility.
            callBackerDownload.Callback = OnClickedDownload;
            callBackerUpload.Callback = OnClickedUpload;

            switch (type)
            {
                case BUTTON_TYPE.BUTTON_TYPE_DOWNLOAD:
                    callBackerDownload.gameObject.SetActive(isDownloadDisp);
                    callBackerUpload.gameObject.SetActive(false);
                    break;

                case BUTTON_TYPE.BUTTON_TYPE_UPLOAD:
                    callBackerDownload.gameObject.SetActive(false);
                    callBackerUpload.gameObject.SetActive(isUploadDisp);
                    break;
                case BUTTON_TYPE.BUTTON_TYPE_DOWNLOADANDUPDATE:
                    callBackerDownload.gameObject.SetActive(isDownloadDisp);
                    callBackerUpload.gameObject.SetActive(isUploadDisp);
                    break;
                default:
                    break;
            }
        }

        #region UI処理

        private void OnClickedDownload()
        {
            // In cloud gaming nothing is downloaded; TitleUi.Disabled is called instead.
            if (AppConfig.IsCloudGaming)
            {
                TitleUi.Disabled();
                return;
            }

            // ダウンロード処理
            var pdfBank = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GetStaticInWorld().GetComponentInChildren<IW_PDFBank>();
            // Example: a bank path ending in report.pdf gives the default name report.pdf and the
            // extension pdf without its dot, both passed to the save dialog.
            var defaultName = Path.GetFileName(pdfBank.PDFList_[bankId].path_);
            var ext = Path.GetExtension(pdfBank.PDFList_[bankId].path_)?.Replace(".", "");

            //保存するフォルダ
            string folderName = "";

            // Windows starts in Application.dataPath and macOS in Documents/Downloads with forward
            // slashes; other platforms pass an empty folder.
            switch (Application.platform)
            {
                //PC環境ネイティブ
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    folderName = Application.dataPath;
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    folderName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Downloads";
                    folderName = folderName.Replace("\\", "/");
                    break;
            }

            // The dialog answers asynchronously, and its chosen path is handed to PDFDownloadCol
            // running on this component.
            StandaloneFileBrowser.SaveFilePanelAsync(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_1"), folderName, defaultName, ext, path => StartCoroutine(PDFDownloadCol(path)));
        }

        private void OnClickedUpload()
        {
            // Holds the bank entry's extension without its dot, not a name, and is passed as the
            // open dialog's extension.
            var defaultName = Path.GetExtension(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GetStaticInWorld().GetComponentInChildren<IW_PDFBank>().PDFList_[bankId].path_)?.Replace(".", "");

            //保存するフォルダ
            string folderName = "";

            switch (Application.platform)
            {
                //PC環境ネイティブ
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    folderName = Application.dataPath;
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    folderName = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Downloads";
                    folderName = folderName.Replace("\\", "/");
                    break;
            }

            // Upload runs only while a full-screen PDF display exists; otherwise the click does
            // nothing.
            if(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display != null)
            {
                List<string> attachFileList = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.FilePath;

                // With exactly one attached file the picker opens directly. With any other count a
                // DocumentFileList popup lists the files instead, and no upload starts from here.
                if(attachFileList.Count == 1)
                {
                    // アップロード処理
                    StandaloneFileBrowser.OpenFilePanelAsync(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_6"), folderName, defaultName, false, paths => StartCoroutine(PDFUploadCol(paths, attachFileList)));
                }
                else
                {
                    DocumentFileList docList = (DocumentFileList)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/DocumentFileList", true, false);

                    int index = 0;
                    List<DocumentFileList.PDFInfo> temp = new List<DocumentFileList.PDFInfo>();

                    foreach(string str in attachFileList)
                    {
                        DocumentFileList.PDFInfo info = new DocumentFileList.PDFInfo();

                        // The display name is the override name for this index, or the path's file
                        // name when the override is empty.
                        string overrideName = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.GetOverrideName(index);
                        if (overrideName == "")
                        {
                            info.filename = System.IO.Path.GetFileName(str);
                        }
                        else
                        {
                            info.filename = overrideName;
                        }

                        temp.Add(info);

                        index++;
                    }

                    // Passes this component so each list node can read bankId_.
                    docList.Initialize(temp, this);
                }
            }
        }

        #endregion UI処理

        /// <summary>
        /// PDFダウンロード処理
        /// </summary>
        /// <param name="path">保存先パス</param>
        /// <returns></returns>
        public IEnumerator PDFDownloadCol(string path)
        {
            // Waits one second before acting on the dialog result.
            yield return new WaitForSeconds(1);

            // An empty path means no file was chosen, so nothing is saved.
            if (path == "")
            {
                yield break;
            }

            string filename = Path.GetFileName(path);
            string directo = Path.GetDirectoryName(path);

            //フルスクリーンか通常かで分岐
            if (SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display != null)
            {
                // Saves from the full-screen display when one exists, otherwise from the current
                // viewer, using the chosen file name and folder.
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SaveCurrentFullScreenPDF(filename, directo);
            }
            else
            {
                SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.SaveCurrentViewerPDF(filename, directo);
            }

            //Popupの表示を待つ
            while (true)
            {
                // Polls once per frame until no popup is on top or the top one is the
                // share-contents popup, so the notice is not stacked over another popup.
                var popup = PopupManager.Instance.GetPopup();

                //ポップアップがNULLなら終了
                if (popup == null)
                    break;

                //コンテンツ共有だったら終了
                if (popup.GetComponent<Popup_ShareContents>())
                    break;

                yield return null; //無かったら待つ
            }

            // The notice opens as soon as the save call returns and the popup wait ends.
            var sharePopup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false);
            sharePopup.GetComponentInChildren<PopupCommonOk>().
                Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_2"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_3"), null, null, true);
        }

        /// <summary>
        /// PDFアップロード処理
        /// </summary>
        /// <param name="paths">選択されたファイルのパス</param>
        /// <param name="attachFileList">添付ファイル一覧</param>
        /// <returns></returns>
        private IEnumerator PDFUploadCol(string[] paths, List<string> attachFileList)
        {
            // As in PDFDownloadCol, one second passes first; a picker that returns no path, or an
            // empty first path, ends here.
            yield return new WaitForSeconds(1);

            if (paths.Length == 0 || paths[0] == "")
            {
                yield break;
            }

            // アップロード処理
            ulong roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
            string gimmickName = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.GimmickName;
            // Counts from 0; this method is started only for a single attached file, so the number
            // here is 0.
            int contentNumber = attachFileList.Count - 1;

            // The whole file is read into memory at once, and only the first selected path is
            // used.
            byte[] bytes = File.ReadAllBytes(paths[0]);
            string fileName = System.IO.Path.GetFileName(paths[0]);

            // Convert.ToInt32 throws OverflowException if the room id exceeds int.MaxValue.
            var data = GimmickContentUploadPdfContainer.GetRequestData(Convert.ToInt32(roomId), gimmickName, contentNumber, bytes, fileName);

            //Popupの表示を待つ
            while (true)
            {
                var popup = PopupManager.Instance.GetPopup();

                //ポップアップがNULLなら終了
                if (popup == null)
                    break;

                //コンテンツ共有だったら終了
                if (popup.GetComponent<Popup_ShareContents>())
                    break;

                yield return null; //無かったら待つ
            }

            // アップロード中
            PopupSquareProgress bar = (PopupSquareProgress)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_SquareProgress", true, false);
            // Captured by the close callback; it stays false unless the response result is OK.
            bool uploaded = false;
            // After a successful upload, the progress popup's close callback shows a completion
            // notice, whose OK then closes the share-contents popup if it is open.
            bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_2"), false, null, () =>
            {
                if (!uploaded)
                {
                    return;
                }
                ((PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true, false)).
                Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_1"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_8"), null, () =>
                {
                    if (SingletonMonoBehaviour<ShareContentsManager>.Instance.popupShareContents)
                    {
                        SingletonMonoBehaviour<ShareContentsManager>.Instance.popupShareContents.Close(null);
                    }
                }, true);
            });

            // Lets one frame pass after opening the progress popup before the request starts.
            yield return null;

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentUploadPdfContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)data,
            () =>
            {
                GimmickContentUploadPdfResponse response = GimmickContentUploadPdfContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                // Only an "OK" result shows the completion notice and broadcasts the new path to
                // other players under the local file name; any other result comes to the error
                // handler below, which closes the bar.
                if (response.__bas.result == "OK")
                {
                    // Must be set before bar.Close, because closing runs the callback that checks
                    // it.
                    uploaded = true;
                    //ゲージ表示を消す
                    bar.Close(null);

                    //ネットワークで送る
                    int resRoomId = response.__dat.roomId;
                    string resGimmickName = response.__dat.gimmickName;
                    int resContentNumber = response.__dat.contentNumber;
                    string path = response.__dat.path;
                    SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PDFDocumentUploadedByBroadcast(resRoomId, resGimmickName, resContentNumber, path, fileName);
                }
            },
            (code, container) =>
            {
                // エラーログ出力
                Debug.Log(string.Format("PDFUploadAPI　ErrCode: {0}", code.ToString()));
                // Closing while uploaded is still false makes the close callback return without a
                // notice.
                bar.Close(null);
            });
        }
    }
}
