using System;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 年齢確認ポップアップ: "yes" runs the OK action, "no" the other; either closes it.
    /// </summary>
    public class PopupAgeLimit : PopupBase
    {
        private Action okAction_ = null;
        private Action noAction_ = null;

        public void Initialize(Action okAction, Action noAction)
        {
            okAction_ = okAction;
            noAction_ = noAction;
        }

        public void OnClickOk()
        {
            Close();
            okAction_?.Invoke();
        }

        public void OnClickNo()
        {
            Close();
            noAction_?.Invoke();
        }
    }
}
