/*
 * Holds the list of targets a PDF page is drawn on, a lazily taken snapshot of what each target
 * showed (texture, sprite, world scale), and four values for the current display. StoreInitialize
 * takes the snapshot, and GetInitTargetData takes it on first request if it is missing.
 * SetCurrentDisplay overwrites all display state in one call, and the getters return those values
 * unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// Shared part of the PDF viewers: the meshes / sprites a page is drawn on, what they showed
    /// at load, and which PDF and page are shown now. The client draws the pages and reports the
    /// state back through SetCurrentDisplay.
    /// </summary>
    public class IW_PDFDisplayBase : IW_GimmickBase
    {
        //--------------------------------------------------------------
        [System.Serializable]
        public class DisplayTargetData
        {
            public MeshRenderer displayMesh_ = null;
            public string displayMeshTextureName_ = "";
            public Image displaySprite_ = null;
            public MeshRenderer spriteSizeReferenceMesh_ = null;        //スプライトの大きさを合わせるメッシュ
            public Vector2 displaySpriteSizeDirect_ = Vector2.zero;     //スプライトの大きさの直接指定（0で指定なし）
        }

        // 読み込み時の表示
        public class InitTargetData
        {
            public Texture initTexture_ = null;
            public Sprite initSprite_ = null;
            /// <summary>
            /// Stays (1,1,1), and the texture stays null, when the target has no mesh.
            /// </summary>
            public Vector3 initLossyScale_ = Vector3.one;
        }

        //--------------------------------------------------------------
        [SerializeField] List<DisplayTargetData> displayTargetList_ = new List<DisplayTargetData>();

        /// <summary>
        /// Null until the first snapshot; its entries match displayTargetList_ one to one as it was
        /// at that moment.
        /// </summary>
        List<InitTargetData> initTargetList_ = null;
        bool isDisplayed_ = false;
        /// <summary>
        /// currentPDF_, currentPage_ and maxPage_ start at 0 and change only through
        /// SetCurrentDisplay, which stores whatever values it is given.
        /// </summary>
        int currentPDF_ = 0;
        int currentPage_ = 0;
        int maxPage_ = 0;

        //--------------------------------------------------------------
        public List<DisplayTargetData> GetDisplayTargetList()
        {
            return displayTargetList_;
        }

        //--------------------------------------------------------------
        // 読み込み時の表示を覚えておく
        public void StoreInitialize()
        {
            // Calling this again replaces the snapshot with what the targets show at that moment.
            initTargetList_ = new List<InitTargetData>();
            foreach (var target in displayTargetList_)
            {
                var init = new InitTargetData();
                if (target.displayMesh_ != null)
                {
                    // Renderer.material gives this renderer its own material instance, so reading
                    // it here already separates the renderer from the shared material.
                    var mat = target.displayMesh_.material;
                    // The named texture property is used only when a name is set and the material
                    // has that property; otherwise mainTexture is taken.
                    init.initTexture_ = (target.displayMeshTextureName_ != "" && mat.HasProperty(target.displayMeshTextureName_)) ? mat.GetTexture(target.displayMeshTextureName_) : mat.mainTexture;
                    init.initLossyScale_ = target.displayMesh_.transform.lossyScale;
                }
                if (target.displaySprite_ != null)
                {
                    init.initSprite_ = target.displaySprite_.sprite;
                }
                initTargetList_.Add(init);
            }
        }

        // 読み込み時の表示（まだ覚えていなければ今の表示）
        public InitTargetData GetInitTargetData(int index)
        {
            if (initTargetList_ == null)
            {
                StoreInitialize();
            }
            // index must lie within the snapshot's count, which equals displayTargetList_.Count at
            // the time the snapshot was taken.
            return initTargetList_[index];
        }

        //--------------------------------------------------------------
        public bool IsDisplayed()
        {
            return isDisplayed_;
        }

        public int CurrentPDF()
        {
            return currentPDF_;
        }

        public int CurrentPage()
        {
            return currentPage_;
        }

        public int MaxPage()
        {
            return maxPage_;
        }

        //--------------------------------------------------------------
        // 表示状態を設定
        public void SetCurrentDisplay(bool isDisp, int pdf, int page, int maxPage)
        {
            isDisplayed_ = isDisp;
            currentPDF_ = pdf;
            currentPage_ = page;
            maxPage_ = maxPage;
        }
    }
}
