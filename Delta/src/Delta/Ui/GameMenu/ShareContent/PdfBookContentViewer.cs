/*
 * Renders PDF pages into two UI images and manages the textures they need. Initialize first frees
 * everything made for the previous spread, stores the param and the close action, and then renders
 * both pages through SetPage. Each rendered page gets a new texture and sprite, which stay in the
 * two lists until the next Initialize or an explicit UnloadResources destroys them. The close
 * button only forwards to the action given in Initialize.
 */
using System;
using System.Collections.Generic;
using Delta.Ui.Common;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu.ShareContent
{
    /// <summary>
    /// PDF shown as an open book inside the share popup: the given page on the left and the next one on
    /// the right (empty after the last page).
    /// </summary>
    public class PdfBookContentViewer : MonoBehaviour
    {
        /// <summary>
        /// Height in pixels a page is rendered at; the width keeps the page's aspect ratio.
        /// </summary>
        private const int PAGE_TEXTURE_HEIGHT = 1024;

        /// <summary>
        /// 本のパラメータ
        /// </summary>
        public class PdfBookParam
        {
            public PDFDocument document = default;
            public int bankId = default;
            public int pageId = default;

            public PdfBookParam(PDFDocument doc, int bankIdx, int pageIdx)
            {
                document = doc;
                bankId = bankIdx;
                pageId = pageIdx;
            }
        }

        [SerializeField]
        private Image                     leftPage_;
        [SerializeField]
        private Image                     rightPage_;
        [SerializeField]
        private UiColliderCallbacker      callbackerCloseBase;

        private PdfBookParam curBookParam_;
        private Action parentCloseAction_;
        private List<Sprite> createSpriteList_ = new List<Sprite>();
        private List<Texture2D> createTexture2DList_ = new List<Texture2D>();


        public void Initialize(PdfBookParam bookParam, Action closeAction = null)
        {
            // This runs before rendering so that a new spread does not keep the old pages'
            // textures alive; the images point at destroyed sprites until SetPage replaces them
            // below.
            UnloadResources();

            curBookParam_ = bookParam;
            parentCloseAction_ = closeAction;
            callbackerCloseBase.Callback = OnClickedClose;

            SetPage(leftPage_, bookParam.pageId);
            SetPage(rightPage_, bookParam.pageId + 1);
        }


        public void OnClickedClose()
        {
            if(parentCloseAction_ != null)
            {
                parentCloseAction_.Invoke();
            }
        }


        /// <summary>
        /// リソースを破棄
        /// </summary>
        public void UnloadResources()
        {
            foreach (var sprite in createSpriteList_)
            {
                Destroy(sprite);
            }
            foreach (var texture2D in createTexture2DList_)
            {
                Destroy(texture2D);
            }
            createSpriteList_.Clear();
            createTexture2DList_.Clear();
        }


        /// <summary>
        /// SetPage reads the document from curBookParam_, so Initialize must store the param before
        /// calling it.
        /// </summary>
        private void SetPage(Image target, int page)
        {
            PDFDocument document = curBookParam_.document;
            // A missing document, or an index outside 0 to page count minus one, clears and
            // disables the image and creates nothing.
            if (document == null || page < 0 || page >= document.GetPageCount())
            {
                target.sprite = null;
                target.enabled = false;
                return;
            }

            Vector2 pageSize = document.GetPageSize(page);
            // The width is scaled to the fixed height: a 595 by 842 page gives 595 * 1024 / 842 =
            // 723.6, cut to 723 pixels.
            int width = (int)((pageSize.x * PAGE_TEXTURE_HEIGHT) / pageSize.y);
            Texture2D texture2D;
            using (PDFRenderer renderer = new PDFRenderer())
            {
                texture2D = renderer.RenderPageToTexture(document.GetPage(page), width, PAGE_TEXTURE_HEIGHT);
            }
            texture2D.filterMode = FilterMode.Bilinear;
            Sprite sprite = Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f));
            target.sprite = sprite;
            target.enabled = true;

            // Both objects are tracked so UnloadResources can destroy them; the renderer is
            // disposed above, but the texture stays.
            createSpriteList_.Add(sprite);
            createTexture2DList_.Add(texture2D);
        }
    }
}
