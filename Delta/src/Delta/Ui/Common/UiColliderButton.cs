using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ボタンの当たり判定。押されると BtAction と AddAction で足した処理を実行する。
    /// ButtonAction は派生クラスが必要なときに自分で呼ぶ
    /// </summary>
    public class UiColliderButton : UiColliderBase
    {
        private readonly UnityEvent actions = new UnityEvent();

        /// <summary>
        /// 押されたときの処理を足す
        /// </summary>
        public void AddAction(UnityAction action)
        {
            actions.AddListener(action);
        }

        public override void ButtonAction_play(Transform t = null)
        {
            BtAction();
            actions.Invoke();
        }

        /// <summary>
        /// 派生クラスのボタンの処理
        /// </summary>
        protected virtual void BtAction()
        {
        }

        /// <summary>
        /// 選択中の見た目を切り替える(SwitchButtonEnabled と同じ。押せるかどうかは変えない)
        /// </summary>
        public void SetButtonEnabled(bool enabled)
        {
            SwitchButtonEnabled(enabled);
        }

        /// <summary>
        /// 選択中の見た目(Button の Animator の Selected / Normal)を切り替える
        /// </summary>
        public void SwitchButtonEnabled(bool enabled)
        {
            UiColliderCallbacker.SwitchLook(GetComponent<Button>(), enabled);
        }
    }
}
