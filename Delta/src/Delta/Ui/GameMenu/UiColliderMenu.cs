/*
 * Menu item button whose type field picks the screen it opens, from the items of MenuObjectType.
 */
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ゲームメニューの項目のボタン。type がどの画面を開くかを表す
    /// </summary>
    public class UiColliderMenu : UiColliderCallbacker
    {
        /// <summary>
        /// メニューの項目。GameMenu の Menus はこの順に並ぶ
        /// </summary>
        public enum MenuObjectType
        {
            /// <summary>
            /// Members take values from 0 in this order, so inserting one shifts every later value.
            /// </summary>
            Profile,
            Room,
            Ticket,
            TicketDebug,
            Option,
            Scene,
            Contact,
            MailLink,
            LinkTicketCode,
            Logout,
            QuitToTicketMenu,
            Quit,
        }

        /// <summary>この項目の種類</summary>
        public MenuObjectType type;
    }
}
