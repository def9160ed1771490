/*
 * Lays out a ranking as a title, an optional background image, the player's own line and one text
 * row per entry, filling rows under content from its first child.
 */
using UnityEngine;
using UnityEngine.UI;
using IwSdk.Component.SaveData;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ランキングのウィンドウ。RankingUIManager(ポップアップ)と RankingUIController(ワールドのボード)が中身を入れる
    /// </summary>
    public class RankingWindow : PopupBase
    {
        [Header("閉じるボタン")]
        [SerializeField]
        public UiColliderCallbacker closeButton;
        [Header("差し替え画像の親フレーム")]
        [SerializeField]
        public GameObject backGroundImageParent;
        [Header("差し替え画像")]
        [SerializeField]
        public Image backGroundImage;
        [Header("タイトル表示")]
        [SerializeField]
        public Text titleText;
        [Header("自分の順位表示")]
        [SerializeField]
        public Text myselfText;
        [Header("順位の行の親(最初の子が1行のひな形)")]
        [SerializeField]
        public Transform content;

        /// <summary>
        /// ランキングのタイトル(MenuTitle が空なら RankingKey)、背景、自分の順位と、最後に受けたランキングの行を
        /// 上から displayCount 行まで入れる(行は content の子: 足りなければ最初の子を複製し、余りは隠す)
        /// </summary>
        public void SetRanking(IW_SaveRanking ranking, int displayCount = int.MaxValue)
        {
            if (titleText != null)
            {
                titleText.text = string.IsNullOrEmpty(ranking.MenuTitle) ? ranking.RankingKey : ranking.MenuTitle;
            }
            if (myselfText != null)
            {
                var self = ranking.SelfRanking;
                // With no SelfRanking the line is empty. Otherwise rank, name and points are
                // joined by spaces, the same format as the rows below.
                myselfText.text = self != null ? self.rank_ + " " + self.name_ + " " + self.point_ : "";
            }
            if (backGroundImageParent != null)
            {
                // The frame shows only when both a background sprite and an image to show it are
                // present.
                backGroundImageParent.SetActive(ranking.BackGround != null && backGroundImage != null);
            }
            if (ranking.BackGround != null && backGroundImage != null)
            {
                backGroundImage.enabled = true;
                backGroundImage.sprite = ranking.BackGround;
            }
            // With no child under content there is no template, so no rows are touched.
            if (content != null && content.childCount > 0)
            {
                var rows = ranking.GetLatestRanking();
                // For example, with 5 rows, displayCount 4 and 3 children: count is 4, the loop
                // runs 4 times, children 0 to 2 are reused and child 0 is cloned for the fourth
                // row.
                int count = Mathf.Min(rows.Count, displayCount);
                for (int i = 0; i < Mathf.Max(count, content.childCount); i++)
                {
                    // The clone is appended under content, so its index matches i and the next
                    // childCount check sees it.
                    Transform row = i < content.childCount ? content.GetChild(i) : Instantiate(content.GetChild(0), content);
                    // Rows past count stay as children but are hidden; when count is 0, the
                    // template itself is hidden too.
                    row.gameObject.SetActive(i < count);
                    if (i < count)
                    {
                        // Each row object must carry its own Text component.
                        row.GetComponent<Text>().text = rows[i].rank_ + " " + rows[i].name_ + " " + rows[i].point_;
                    }
                }
            }
        }
    }
}
