using System.Collections.Generic;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World
{
    /// <summary>
    /// The world's list of PDF files (built in, or added at run time by URL) that the viewers
    /// (IW_PDFDisplay) refer to by index, and the state of the world's main viewer
    /// (ViewerReceiver).
    /// </summary>
    public class IW_PDFBank : IW_PDFDisplayBase
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class PDFData
        {
            public string path_ = "";           //パスまたはURL
            public string fileName_ = "";
            public TextAsset buff_ = null;      //組み込みのPDF
            public bool saveOK_ = false;        //保存を許す
        }

        //--------------------------------------------------------------
        // 展開したPDFを置くフォルダ
        public static string DeployPDFFilePath => Application.persistentDataPath + "/PDF/";

        //--------------------------------------------------------------
        public List<PDFData> PDFList_ = new List<PDFData>();

        [SerializeField] GameObject viewerReceiver_ = null;    //メインのビューワー

        //--------------------------------------------------------------
        public GameObject ViewerReceiver => viewerReceiver_;

        //--------------------------------------------------------------
        // URLのPDFを index 番に登録（足りない分は空で埋める）
        public void AppendBank(int index, string url, bool isSave)
        {
            while (PDFList_.Count <= index)
            {
                PDFList_.Add(new PDFData());
            }
            var data = PDFList_[index];
            data.path_ = url;
            data.fileName_ = System.IO.Path.GetFileName(url);
            data.buff_ = null;
            data.saveOK_ = isSave;
        }

        //--------------------------------------------------------------
        public void Clear()
        {
            PDFList_.Clear();
            SetCurrentDisplay(false, 0, 0, 0);
        }
    }
}
