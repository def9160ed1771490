using System.Collections.Generic;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A web page board: a list of URLs, one of which (CurrentAssign) is shown on the target
    /// meshes or in the viewer. The client opens the page and records what it shows through
    /// SetCurrentDisplay.
    /// </summary>
    public class IW_WebPageDisplay : IW_GimmickBase
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class WebPageDisplayTargetData
        {
            public MeshRenderer displayMesh_ = null;
        }

        //--------------------------------------------------------------
        [SerializeField] List<string> urlList_ = new List<string>();
        [SerializeField] List<WebPageDisplayTargetData> displayTargetList_ = new List<WebPageDisplayTargetData>();

        bool isDisplayed_ = false;
        int currentAssign_ = 0;

        //--------------------------------------------------------------
        public List<WebPageDisplayTargetData> GetDisplayTargetList()
        {
            return displayTargetList_;
        }

        // assign番目のURL。範囲外ならfalse
        public bool GetURL(int assign, ref string url)
        {
            if (assign < 0 || urlList_.Count <= assign)
            {
                return false;
            }
            url = urlList_[assign];
            return true;
        }

        public int MaxURLNum()
        {
            return urlList_.Count;
        }

        //--------------------------------------------------------------
        public bool IsDisplayed()
        {
            return isDisplayed_;
        }

        public int CurrentAssign()
        {
            return currentAssign_;
        }

        public void SetCurrentDisplay(bool isDisp, int assign)
        {
            isDisplayed_ = isDisp;
            currentAssign_ = assign;
        }
    }
}
