/*
 * A popup that lists PDF entries. Initialize stores the entry list and the owning
 * DocumentFileOperation and wires the close button. It then creates one DocumentNode per entry
 * under the content object, numbering them 0, 1, 2 in list order and tagging each with the
 * operation's bank id.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Ui.Common
{
    public class DocumentFileList : PopupBase
    {
        #region クラス

        public class PDFInfo
        {
            public string filepath;
            public string filename;
        }

        #endregion クラス

        #region シリアライズ

        [SerializeField]
        private UiColliderCallbacker callBackerClose;

        [SerializeField]
        private GameObject content;

        [SerializeField]
        List<string> attachPDFFileList = new List<string>();

        #endregion シリアライズ

        private DocumentFileOperation docFileOperationIns;
        private List<PDFInfo> pdfInfos;

        /// <summary>
        /// Called after the popup is opened; each call adds a fresh set of nodes for the given
        /// list.
        /// </summary>
        public void Initialize(List<PDFInfo> list, DocumentFileOperation instance)
        {
            docFileOperationIns = instance;
            pdfInfos = list;

            // ボタンの表示の初期化
            SetupUI();
        }

        private void SetupUI()
        {
            callBackerClose.Callback = OnClickedClose;

            // ドキュメント情報の設定
            AddDocumentInfos();
        }

        // ドキュメント情報の追加・表示
        private void AddDocumentInfos()
        {
            // index is the entry's position in pdfInfos and becomes its contentIdx.
            int index = 0;
            foreach (PDFInfo info in pdfInfos)
            {
                DocumentNode.CreateNode(new DocumentNode.DocumentInfo()
                {
                    contentIdx = index,
                    fileName = info.filename,
                    filePath = info.filepath,
                    bankAssign = docFileOperationIns.bankId_,

                }, content.transform).Initialize();

                index++;
            }
        }

        #region UI処理

        private void OnClickedClose()
        {
            Close(null);
        }

        #endregion UI処理
    }
}
