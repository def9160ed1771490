using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージのログの項目のボタン
    /// </summary>
    public class UiColliderDirectMessage : UiColliderCallbacker
    {
    }
}
