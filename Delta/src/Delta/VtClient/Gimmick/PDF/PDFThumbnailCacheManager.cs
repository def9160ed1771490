using System.Collections.Generic;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace Delta.VtClient.Gimmick.PDF
{
    /// <summary>
    /// For each PDF display in thumbnail mode, the thumbnail page chosen for each content number (set when a
    /// content overrides the display's document).
    /// </summary>
    public class PDFThumbnailCacheManager : MonoBehaviour
    {
        #region メンバー変数
        private Dictionary<IW_PDFDisplay, Dictionary<int, int>> thumbnailPages_ = new Dictionary<IW_PDFDisplay, Dictionary<int, int>>();
        #endregion

        #region メソッド
        /// <summary>
        /// Starts an empty record for every thumbnail-mode display of the world.
        /// </summary>
        public void Initialize(List<IW_PDFDisplay> displays)
        {
            thumbnailPages_.Clear();
            foreach (IW_PDFDisplay display in displays)
            {
                if (display != null && display.IsThumbnail && !thumbnailPages_.ContainsKey(display))
                {
                    thumbnailPages_.Add(display, new Dictionary<int, int>());
                }
            }
        }

        /// <summary>
        /// Records the thumbnail page of a content shown on the display, replacing an earlier one.
        /// </summary>
        public void OverrideRegist(IW_PDFDisplay display, int contentNum, int thumbnailPage)
        {
            Dictionary<int, int> pages;
            if (!thumbnailPages_.TryGetValue(display, out pages))
            {
                pages = new Dictionary<int, int>();
                thumbnailPages_.Add(display, pages);
            }
            pages[contentNum] = thumbnailPage;
        }

        public void Clear()
        {
            thumbnailPages_.Clear();
        }
        #endregion
    }
}
