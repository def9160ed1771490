/*
 * Runs ButtonAction on a pointer press or on a click of its Button, if any.
 */
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// リストの項目(ノード)の当たり判定。ポインタで押されたときと、Button があればそのクリックで
    /// ButtonAction を実行する
    /// </summary>
    public class UiColliderNode : UiColliderBase
    {
        protected override void Awake()
        {
            base.Awake();
            Button button = GetComponent<Button>();
            if (button)
            {
                // Pointer presses call ButtonAction_play directly, not through onClick, so each
                // press runs it once.
                button.onClick.AddListener(() => ButtonAction_play());
            }
        }
    }
}
