/*
 * Flips a Toggle on pointer presses after running ButtonAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Toggle 付きの当たり判定。ポインタで押されるとトグルを切り替える
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class UiColliderToggleCallbacker : UiColliderBase
    {
        /// <summary>トグル</summary>
        public Toggle GetToggle
        {
            // Looked up on each access; RequireComponent keeps one present.
            get { return GetComponent<Toggle>(); }
        }

        /// <summary>トグルをオンにする</summary>
        public void SetOn()
        {
            GetToggle.isOn = true;
        }

        /// <summary>トグルの子の Text の文字列を設定する</summary>
        public string SetText
        {
            set
            {
                Text text = GetComponentInChildren<Text>(true);
                if (text)
                {
                    text.text = value;
                }
            }
        }

        public override void ButtonAction_play(Transform t = null)
        {
            // ButtonAction runs even when the toggle is not interactable; only the flip is
            // skipped.
            base.ButtonAction_play(t);
            Toggle toggle = GetComponent<Toggle>();
            if (toggle.interactable)
            {
                // Changing isOn fires the toggle's onValueChanged.
                toggle.isOn = !toggle.isOn;
            }
        }
    }
}
