/*
 * Shows a message on a Text for a set number of seconds. SetText writes the message and starts the
 * countdown, Update takes each frame's time off it and clears the Text when it runs out, and a
 * SetText during the countdown replaces both message and time.
 */
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Core.Test
{
    /// <summary>
    /// 開発用: 画面に文字を一定時間出す。SetText で出し、時間(秒)が過ぎると消える
    /// </summary>
    public class DebugOutText : SingletonMonoBehaviour<DebugOutText>
    {
        [SerializeField]
        private Text text = null;

        private float remainTime;

        /// <summary>
        /// 文字を出す
        /// </summary>
        /// <param name="message">出す文字</param>
        /// <param name="displayTime">出しておく時間(秒)</param>
        /// <returns>画面に出せたか(出す Text が無い・非表示なら false)</returns>
        public bool SetText(string message, float displayTime)
        {
            // A missing or hidden Text gets no message and no countdown, so the caller learns from
            // false that nothing was shown.
            if (!text || !text.gameObject.activeInHierarchy)
            {
                return false;
            }
            remainTime = displayTime;
            text.text = message;
            return true;
        }

        /// <summary>
        /// 文字の表示・非表示を切り替える
        /// </summary>
        public void SetDebugOutText(bool show)
        {
            if (text)
            {
                text.gameObject.SetActive(show);
            }
        }

        private void Update()
        {
            // Zero or less means nothing is counting, so a displayTime of zero or less leaves the
            // message up until the next SetText.
            if (remainTime <= 0f)
            {
                return;
            }
            remainTime -= Time.deltaTime;
            if (remainTime <= 0f && text)
            {
                text.text = "";
            }
        }
    }
}
