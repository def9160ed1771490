/*
 * Button for an option category; State lists the categories it can stand for: settings, other info
 * and debug.
 */
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// オプションのカテゴリのボタン
    /// </summary>
    public class UiColliderCategory : UiColliderCallbacker
    {
        /// <summary>オプションのカテゴリ</summary>
        public enum State
        {
            Setting,
            OtherInfo,
            Debug,
        }
    }
}
