using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A PDF viewer placed in the world. Index lists the entries of the world's PDF bank
    /// (IW_PDFBank) it can show, in its own (local) order; a thumbnail viewer shows one page
    /// (ThumbnailPage) as a picture. File names shown to the user can be overridden per entry.
    /// </summary>
    public class IW_PDFDisplay : IW_PDFDisplayBase
    {
        //--------------------------------------------------------------
        // ボタン操作の種類
        public enum Operation
        {
            Grab,           //つかんだだけ（表示の切り替え）
            Next,           //次のページ
            Back,           //前のページ
            Display,        //表示
            Mini,           //非表示
            CopyFromPair,   //対のビューワーの表示をコピー
        }

        //--------------------------------------------------------------
        [SerializeField] string gimmickName_ = "";
        [SerializeField] List<int> index_ = new List<int>();    //PDFバンクの配列番号
        [SerializeField] bool isThumbnail_ = false;
        [SerializeField] int thumbnailPage_ = 0;
        [SerializeField] List<string> filePath_ = new List<string>();   //添付ファイルのパス（ローカル番号順）

        /// <summary>
        /// Not serialized, so it starts empty on each load. SetOverrideName grows it on demand.
        /// </summary>
        List<string> overrideNameList_ = new List<string>();    //上書きしたファイル名

        //--------------------------------------------------------------
        public string GimmickName => gimmickName_;
        /// <summary>
        /// Setting a new list leaves the override names alone; they stay keyed by local index.
        /// </summary>
        public List<int> Index { get => index_; set => index_ = value; }
        public bool IsThumbnail => isThumbnail_;
        public int ThumbnailPage { get => thumbnailPage_; set => thumbnailPage_ = value; }
        public List<string> FilePath => filePath_;
        public string ThumbnailFileName { get; set; } = "";
        public bool IsUploadThumbnail { get; set; } = false;

        //--------------------------------------------------------------
        public void ChangeGimmickName(string name)
        {
            gimmickName_ = name;
        }

        //--------------------------------------------------------------
        // ローカル番号からPDFバンクの番号へ。範囲外は-1
        public int GetBankIndex(int localIndex)
        {
            // Example: with Index [4, 9], local 1 gives bank 9 and local 2 gives -1.
            return (0 <= localIndex && localIndex < index_.Count) ? index_[localIndex] : -1;
        }

        // PDFバンクの番号からローカル番号へ。無ければ-1
        public int BankIndexToLocalIndex(int bankIndex)
        {
            // IndexOf returns the first match, so a bank entry listed twice maps to its lower
            // local index. An absent entry gives -1.
            return index_.IndexOf(bankIndex);
        }

        //--------------------------------------------------------------
        // 上書きファイル名のリストを count 件にそろえる
        public void AdjustPdfFileNameOverrideList(int count)
        {
            // Pads with null (no override) and trims the tail. A count of 0 clears the list.
            while (overrideNameList_.Count < count)
            {
                overrideNameList_.Add(null);
            }
            if (overrideNameList_.Count > count)
            {
                overrideNameList_.RemoveRange(count, overrideNameList_.Count - count);
            }
        }

        public void SetOverrideName(string name, int localIndex)
        {
            // Negative indexes are ignored.
            if (localIndex < 0)
            {
                return;
            }
            // Grows with null gaps. For example, two entries and localIndex 4 give five entries,
            // with 2 and 3 null.
            if (overrideNameList_.Count <= localIndex)
            {
                AdjustPdfFileNameOverrideList(localIndex + 1);
            }
            overrideNameList_[localIndex] = name;
        }

        // 上書きファイル名。無ければnull
        public string GetOverrideName(int localIndex)
        {
            return (0 <= localIndex && localIndex < overrideNameList_.Count) ? overrideNameList_[localIndex] : null;
        }
    }
}
