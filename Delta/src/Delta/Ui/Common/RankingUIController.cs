/*
 * Fills a ranking window placed on a board in the world and moves the window's root onto a
 * reference transform.
 */
using UnityEngine;
using IwSdk.Component.SaveData;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ワールドのランキングボードに置いたランキングウィンドウ。ボードの位置に合わせて中身を入れる
    /// </summary>
    public class RankingUIController : MonoBehaviour
    {
        /// <summary>
        /// window に ranking の中身(最後に受けたランキングの行を displayCount 行まで)を入れ、reference(無ければそのまま)の位置・向き・大きさに置く
        /// </summary>
        public void SetRanking(RankingWindow window, IW_SaveRanking ranking, Transform reference, int displayCount)
        {
            // A missing window or ranking leaves everything unchanged.
            if (window == null || ranking == null)
            {
                return;
            }
            window.SetRanking(ranking, displayCount);
            if (window.closeButton != null)
            {
                // The close button is hidden, so the board window cannot be closed from itself.
                window.closeButton.gameObject.SetActive(false);
            }
            if (reference != null)
            {
                // The parent is moved when there is one, so the window keeps its offset inside it.
                // The reference's world scale becomes the root's local scale.
                Transform root = transform.parent != null ? transform.parent : transform;
                root.SetPositionAndRotation(reference.position, reference.rotation);
                root.localScale = reference.lossyScale;
            }
        }
    }
}
