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

        /// <summary>
        /// ランキングのタイトル(MenuTitle が空なら RankingKey)、背景、自分の順位を入れる
        /// </summary>
        public void SetRanking(IW_SaveRanking ranking)
        {
            if (titleText != null)
            {
                titleText.text = string.IsNullOrEmpty(ranking.MenuTitle) ? ranking.RankingKey : ranking.MenuTitle;
            }
            if (myselfText != null)
            {
                var self = ranking.SelfRanking;
                myselfText.text = self != null ? self.rank_ + " " + self.name_ + " " + self.point_ : "";
            }
            if (backGroundImageParent != null)
            {
                backGroundImageParent.SetActive(ranking.BackGround != null && backGroundImage != null);
            }
            if (ranking.BackGround != null && backGroundImage != null)
            {
                backGroundImage.enabled = true;
                backGroundImage.sprite = ranking.BackGround;
            }
        }
    }
}
