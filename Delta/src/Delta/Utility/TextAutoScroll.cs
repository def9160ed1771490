/*
 * Shows a message in a fixed frame, centred when it fits and otherwise scrolled leftward in an
 * endless loop driven by iTween. For long text, two copies sit side by side inside textRootRect.
 * The root is tweened left by one text width, which brings the second copy to where the first
 * began; it is then snapped back and tweened again. runAnimation gates both the per-step position
 * updates and the restart, so StopScroll ends the loop.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Utility
{
    public class TextAutoScroll : MonoBehaviour
    {
        // 自動スクロールさせるFrame枠
        [SerializeField]
        private RectTransform frameRect;

        // スクロールするText用
        [SerializeField]
        private RectTransform textRootRect;
        [SerializeField]
        private Text textOriginal;
        [SerializeField]
        private Text textDuplicate;

        // スクロールするポジション
        private Vector2 startPosition;
        private Vector2 endPosition;

        // スクロールする時間
        private float scrollTime;

        // アニメーションを動かすフラグ
        private bool runAnimation = false;

        // アニメーション待機用のコルーチン
        private Coroutine scrollCoroutine;

        public IEnumerator SetMessage(string message)
        {
            // SetMessage is an iterator, so none of it runs unless it is started with
            // StartCoroutine. Clearing first stops any running tween and resets all positions.
            StopScroll();

            // 両方のテキストに同じ文字列を代入
            textOriginal.text = textDuplicate.text = message;

            float textWidth = textOriginal.preferredWidth;

            // テキストの長さが枠の長さ未満なら
            if (textWidth < frameRect.sizeDelta.x)
            {
                // 中央に表示
                textOriginal.rectTransform.localPosition = new Vector3(-0.5f * textWidth, 0f, 0f);

                textOriginal.gameObject.SetActive(true);
                textDuplicate.gameObject.SetActive(false);
            }
            else
            {
                // メッセージの前に空白を追加しておく
                // ※アニメーション中、表示位置を初期位置に戻すときに重複して見えて違和感を抑えるため
                textOriginal.text = textDuplicate.text = "                                              " + message;
                // Width is measured again after padding. Scroll time is 0.02 s per unit of width,
                // so a padded width of 800 takes 16 seconds per pass.
                textWidth = textOriginal.preferredWidth;

                // スクロール時間
                scrollTime = textWidth * 0.02f;

                // 初期位置
                startPosition = new Vector2(0, 0);

                // 最終位置
                endPosition = new Vector2(-textWidth, 0);

                // テキスト用枠を枠の外側に配置
                float frameWidth = frameRect.sizeDelta.x * -0.5f;

                textOriginal.rectTransform.localPosition = new Vector3(frameWidth, 0f, 0.0f);
                // The copy starts exactly one text width after the original. Once the root has
                // moved by -textWidth, the copy occupies the original's starting spot, so the jump
                // back cannot be seen.
                textDuplicate.rectTransform.localPosition = new Vector3(frameWidth + textWidth, 0f, 0.0f);

                textOriginal.gameObject.SetActive(true);
                textDuplicate.gameObject.SetActive(true);

                // Long messages stay still for two seconds before scrolling begins.
                yield return new WaitForSeconds(2f);

                StartScroll();
            }
        }

        private void StartScroll()
        {
            runAnimation = true;

            Hashtable animationSettings
                = new Hashtable();

            animationSettings.Add("from", startPosition);
            animationSettings.Add("to", endPosition);
            animationSettings.Add("time", scrollTime);
            // iTween calls these methods by name on gameObject, so renaming OnUpdatePosition or
            // ResetPosition breaks the loop.
            animationSettings.Add("onupdate", "OnUpdatePosition");
            animationSettings.Add("onupdatetarget", gameObject);
            animationSettings.Add("oncomplete", "ResetPosition");

            iTween.ValueTo(gameObject, animationSettings);

            Debug.Log("animation start");
        }
        public void StopScroll(string message = "")
        {
            // スクロールアニメーション停止
            iTween.Stop(gameObject);
            runAnimation = false;

            // 表示位置リセット
            textRootRect.localPosition = Vector3.zero;
            textOriginal.rectTransform.localPosition = Vector3.zero;
            textDuplicate.rectTransform.localPosition = Vector3.zero;

            // 表示オフ
            textOriginal.gameObject.SetActive(false);
            textDuplicate.gameObject.SetActive(false);
            textOriginal.text = textDuplicate.text = message;
        }

        private void OnUpdatePosition(Vector2 position)
        {
            // Ignores any update that arrives after StopScroll.
            if (!runAnimation) return;

            textRootRect.anchoredPosition = position;
        }

        private void ResetPosition()
        {
            textRootRect.anchoredPosition = startPosition;

            // Restarts from startPosition only while scrolling is still wanted.
            if (runAnimation == true)
            {
                StartScroll();
            }
        }
    }
}
