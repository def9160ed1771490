/*
 * Runs ButtonAction and then the inspector UnityEvent on a pointer press, unless switched off.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Ui.Common
{
    /// <summary>
    /// インスペクターで設定した UnityEvent を押されたときに実行する当たり判定
    /// </summary>
    public class UiColliderUnityEvent : UiColliderBase
    {
        [SerializeField]
        private UnityEvent onPlay = new UnityEvent();

        private bool isButtonEnabled = true;

        public override void ButtonAction_play(Transform t = null)
        {
            // Switched off, neither ButtonAction nor onPlay runs; it starts enabled.
            if (!isButtonEnabled)
            {
                return;
            }
            base.ButtonAction_play(t);
            onPlay.Invoke();
        }

        /// <summary>
        /// 押して実行するかどうかを切り替える
        /// </summary>
        public void SwitchButtonEnabled(bool enabled)
        {
            isButtonEnabled = enabled;
        }
    }
}
