/*
 * Holds the two callbacks for a debug popup; each button closes the popup first and then runs its
 * callback, and either callback may be null.
 */
using System;
using Delta.Ui.Common;

namespace Delta.Ui.Title
{
    /// <summary>
    /// 開発用: ボイスチャットの設定を確かめるポップアップ。決定・閉じるのどちらでも閉じる
    /// </summary>
    public class DebugVoiceChatParam : PopupBase
    {
        private Action decideAction_ = null;
        private Action closeAction_ = null;

        public void Initialize(Action decideAction, Action closeAction)
        {
            decideAction_ = decideAction;
            closeAction_ = closeAction;
        }

        public void OnClickDecide()
        {
            Close();
            decideAction_?.Invoke();
        }

        public void OnClickClose()
        {
            Close();
            closeAction_?.Invoke();
        }
    }
}
