/*
 * Shows a progress gauge and a separate label on one object, with Open and Close switching the
 * object's active state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 進み具合のバー。gauge の塗りの量と文字で出す
    /// </summary>
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Image gauge = null;

        [SerializeField]
        private Text progressText = null;

        /// <summary>
        /// 進み具合(0 から 1)
        /// </summary>
        public void SetProgress(float progress)
        {
            if (gauge)
            {
                // Values outside 0 to 1 are clamped. The label is not touched here, so the caller
                // writes it through SetProgressText.
                gauge.fillAmount = Mathf.Clamp01(progress);
            }
        }

        public void SetProgressText(string text)
        {
            if (progressText)
            {
                progressText.text = text;
            }
        }

        public void Open()
        {
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
