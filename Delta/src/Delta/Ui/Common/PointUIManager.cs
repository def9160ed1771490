/*
 * A singleton that fills a PointWindow from a ranking save entry. Initialize keeps the window and
 * writes the point, total and title texts where those fields are set. It binds the close button to
 * Close, and it shows the background frame only when both the ranking's sprite and the window's
 * image exist, sizing the image to the sprite. Close closes the kept window and forgets it.
 */
using UnityEngine;

using Delta.Core.Utility;
using UnityEngine.UI;
using Delta.Ui.Common;
using IwSdk.Component.SaveData;

namespace Delta.Ui.Common
{
    public class PointUIManager : SingletonMonoBehaviour<PointUIManager>
    {
        /// <summary>
        /// 参照しているランキングデータ
        /// </summary>
        IW_SaveRanking referenceRanking_;

        /// <summary>
        /// ランキングウィンドウ
        /// </summary>
        PointWindow rankingWindow_;

        public void Initialize(PointWindow rankwnd, string disp, string total, IW_SaveRanking refRank)
        {
            rankingWindow_ = rankwnd;

            if (rankingWindow_.pointText != null)
            {
                rankingWindow_.pointText.text = disp;
            }
            if (rankingWindow_.totalText != null)
            {
                rankingWindow_.totalText.text = total;
            }
            if(rankingWindow_.titleText != null)
            {
                // A null or empty MenuTitle falls back to RankingKey.
                rankingWindow_.titleText.text = string.IsNullOrEmpty(refRank.MenuTitle) ? refRank.RankingKey : refRank.MenuTitle;
            }
            if (rankingWindow_.closeButton != null)
            {
                rankingWindow_.closeButton.Callback = () =>
                {
                    Close();
                };
            }

            // Hidden first, so a ranking without a background never shows a frame left visible by
            // an earlier call.
            rankingWindow_.backGroundImageParent.SetActive(false);
            if (refRank.BackGround != null && rankingWindow_.backGroundImage != null)
            {
                rankingWindow_.backGroundImageParent.SetActive(true);

                RectTransform bg;

                if(rankingWindow_.backGroundImage.gameObject.TryGetComponent<RectTransform>(out bg))
                {
                    // The image takes the sprite's texture rectangle size; a sprite cut from a 512
                    // by 256 region, for example, gives a 512 by 256 image.
                    bg.sizeDelta = new Vector2(refRank.BackGround.textureRect.width, refRank.BackGround.textureRect.height);
                    rankingWindow_.backGroundImage.enabled = true;
                    rankingWindow_.backGroundImage.sprite = refRank.BackGround;
                }
            }
        }

        private void Close()
        {
            if(rankingWindow_ != null)
            {
                rankingWindow_.Close();
            }
            // Cleared after closing, so a repeated Close does nothing.
            rankingWindow_ = null;
        }
    }
}
