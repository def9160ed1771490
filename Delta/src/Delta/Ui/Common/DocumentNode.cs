/*
 * Shows one uploadable document slot in a list and uploads a file the user picks into that slot.
 * CreateNode instantiates the prefab and stores the DocumentInfo, and Initialize must run
 * afterwards to fill the labels and hook up the click handler. A click opens a native file dialog
 * filtered by the extension of the PDF bank entry at bankAssign, then reads the chosen file and
 * posts it with the room and gimmick ids while a progress popup is shown. A server "OK" closes the
 * progress popup and broadcasts the stored path to the room, and a shared uploaded flag decides
 * whether the finished message appears.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.VtClient;
using Delta.Network;
using IwSdk.Component.Gimmick.World;
using System;
using System.IO;
using SFB;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Delta.Network.WebRequest;
using Delta.Network.RealTime;
using Delta.Network.Container;
using Delta.Ui.GameMenu;

namespace Delta.Ui.Common
{
    public class DocumentNode : MonoBehaviour
    {
        /// <summary>
        /// Describes one slot: bankAssign indexes the PDF bank list used for the file filter,
        /// contentIdx is the zero-based content number sent to the server and displayed plus one,
        /// and bytes receives the content of the last file read for upload.
        /// </summary>
        public class DocumentInfo
        {
            public int bankAssign;

            public int contentIdx;
            
            public string fileName;

            public string filePath;

            public byte[] bytes;
        }

        /// <summary>
        /// Longest file name shown as is; longer names are cut to this many characters plus an
        /// ellipsis.
        /// </summary>
        [SerializeField]
        private int MAX_TEXT_NUM;

        [SerializeField]
        private UiColliderCallbacker callBackerNode;

        [SerializeField]
        private Text fileNameText;
      
        [SerializeField]
        private Text contentIdText;

        /// <summary>
        /// Set by CreateNode and read by the click handler; setInfo only displays its argument and
        /// never replaces this field.
        /// </summary>
        private DocumentInfo info;

        /// <summary>
        /// ノードを生成
        /// </summary>
        public static DocumentNode CreateNode(DocumentInfo info, Transform parent)
        {
            var node = Instantiate(Resources.Load("Prefab/Menu/_Main/DocumentNode"), parent) as GameObject;

            var it = node.GetComponent<DocumentNode>();

            it.info = info;

            return it;
        }

        public void Initialize()
        {
            setInfo(info);
        }

        public void setInfo(DocumentInfo info)
        {
            string fn = "";

            #region 名前用処理
            //ファイル名は表示上MAX_TEXT_NUM文字以内に収める
            if (info.fileName.Length > MAX_TEXT_NUM)
            {
                // Example with MAX_TEXT_NUM 10: "quarterly_report.pdf" (20 characters) becomes
                // "quarterly_...", while a name of exactly 10 characters is shown unchanged.
                fn = info.fileName.Substring(0, MAX_TEXT_NUM) + "...";
            }
            else
            {
                fn = info.fileName;
            }
            #endregion 名前用処理

            callBackerNode.Callback = new UnityAction(OnClickedNode);
            fileNameText.text = fn;
            // contentIdx is zero-based, so content 0 is labelled "1".
            contentIdText.text = (info.contentIdx + 1).ToString();
        }

        /// <summary>
        /// ノードがクリックされた時の動作
        /// </summary>
        private void OnClickedNode()
        {
            //適用するファイルの拡張子
            var extension = Path.GetExtension(SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.GetStaticInWorld().GetComponentInChildren<IW_PDFBank>().PDFList_[info.bankAssign].path_)?.Replace(".", "");

            // The extension computed above loses its dot, so ".pdf" becomes the filter "pdf". The
            // start folder is the application data folder on Windows and the user's Downloads
            // folder on macOS; other platforms keep the initial value.
            string folderPath = "";
            if ( Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor )
            {
                //アプリケーションフォルダ直下のpdfファイルを表示させる
                folderPath = Application.dataPath;
            }
            else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
            {
                //ダウンロードフォルダのパスを取得し、バックスラッシュをスラッシュに書き換えて表示させる
                folderPath = (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/Downloads").Replace("\\", "/");
            }

            // The dialog allows a single file and hands the chosen paths to the callback, and
            // everything from here on happens inside that callback.
            StandaloneFileBrowser.OpenFilePanelAsync(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_6", System.Array.Empty<object>()), folderPath, extension, false, paths =>
            {
            // SelectButton を押しても空のパス配列が返却されてくる場合があるため
            if (paths.Length == 0 || paths[0] == "") return;
                // The whole file is read into memory and kept on the shared info object before the
                // request is built from it.
                info.bytes = File.ReadAllBytes(paths[0]);

                var roomId = SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.roomId;
                var gimmickName = SingletonMonoBehaviour<IW_Bridge>.Instance.BridgeGimmick.pdfFull_current.display.GimmickName;
                var contentNo = info.contentIdx;
                var fileName = Path.GetFileName(paths[0]);
                BaseRequestData data = GimmickContentUploadPdfContainer.GetRequestData(Convert.ToInt32(roomId), gimmickName, contentNo, info.bytes, fileName);

                // 読み込みバーのPopupを作成
                PopupSquareProgress bar = (PopupSquareProgress)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/Popup_SquareProgress", false, false);
                // Shared by the request's success callback and the progress popup's callback. It
                // stays false on the error path, so closing the bar there shows no finished
                // message.
                bool uploaded = false;
                // The progress popup is opened before the request starts, and after a successful
                // upload its completion callback shows the finished message and then closes the
                // share-contents popup if it is still open.
                bar.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_1", System.Array.Empty<object>()), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_2", System.Array.Empty<object>()), false, null, () => {
                    if (!uploaded) return;
                    // 通信成功した時に呼ばれる
                    // 完了したことを伝える
                    var popup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true);
                    popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_7_1", System.Array.Empty<object>()), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_documentfileoperation_1_8", System.Array.Empty<object>()), null, () => {
                        //共有コンテンツ設定ポップアップを閉じてしまう
                        if ((bool)SingletonMonoBehaviour<ShareContentsManager>.Instance.popupShareContents)
                        {
                            // The (bool) check above uses Unity's object conversion, which is
                            // false for a null or destroyed popup, so a share-contents popup that
                            // is already gone is skipped.
                            SingletonMonoBehaviour<ShareContentsManager>.Instance.popupShareContents.Close();
                        }
                    });
                });

                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(GimmickContentUploadPdfContainer.URL, WebRequestManager.ReceiveType.Json, (WWWForm)data, () => {
                    GimmickContentUploadPdfResponse response = GimmickContentUploadPdfContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                    // Only an "OK" result tells the room; any other result comes to the error
                    // handler below, which closes the bar and sends nothing.
                    if (response.__bas.result == "OK")
                    {
                        // The flag is set before Close so that the progress popup's callback, if
                        // Close runs it, already sees success.
                        uploaded = true;
                        bar.Close();

                        // The broadcast carries the room, gimmick, content number and stored path
                        // returned by the server rather than the local request values; only the
                        // file name comes from the picked path.
                        var _roomId = response.__dat.roomId;
                        var _gimmickName = response.__dat.gimmickName;
                        var _contentIdx = response.__dat.contentNumber;
                        var _filePath = response.__dat.path;
                        SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar.RpcSend_PDFDocumentUploadedByBroadcast(_roomId, _gimmickName, _contentIdx, _filePath, fileName);
                    }

                }, (int code, ErrorContainer container) => {
                    // On an error code the failure is logged and the progress bar is closed.
                    Debug.Log(string.Format("PDFUploadAPI ErrCode: {0}", code.ToString()));
                    bar.Close();
                });
            });
        }
    }
}
