/*
 * Holds one ranking window opened as a popup. Initialize fills it with every row of the ranking
 * and binds its close button to Close, which closes the window and forgets it.
 */
using Delta.Core.Utility;
using IwSdk.Component.SaveData;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ポップアップで開いたランキングウィンドウに中身を入れ、閉じるボタンで閉じる
    /// </summary>
    public class RankingUIManager : SingletonMonoBehaviour<RankingUIManager>
    {
        /// <summary>
        /// ランキングウィンドウ
        /// </summary>
        RankingWindow rankingWindow_;

        public void Initialize(RankingWindow rankwnd, IW_SaveRanking refRank)
        {
            rankingWindow_ = rankwnd;
            // No displayCount is passed, so the default int.MaxValue shows every row.
            rankingWindow_.SetRanking(refRank);
            if (rankingWindow_.closeButton != null)
            {
                rankingWindow_.closeButton.Callback = () =>
                {
                    Close();
                };
            }
        }

        private void Close()
        {
            if (rankingWindow_ != null)
            {
                rankingWindow_.Close();
            }
            // Cleared after closing, so a second press finds no window and does nothing.
            rankingWindow_ = null;
        }
    }
}
