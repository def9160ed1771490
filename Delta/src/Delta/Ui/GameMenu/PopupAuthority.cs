/*
 * Asks for confirmation before a room authority is given to or taken from a named user. One static
 * call opens the shared two-button popup with a localized title, a question built from the name,
 * and localized OK and Cancel buttons; only OK runs the caller's action.
 */
using System;

using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ルームの権限を付ける・外す前の確認
    /// </summary>
    public static class PopupAuthority
    {
        public enum CheckType
        {
            /// <summary>権限を付ける</summary>
            AddCheck,
            /// <summary>権限を外す</summary>
            DeleteCheck,
        }

        /// <summary>
        /// 確認の2ボタンのポップアップを開く。OK で decide を呼ぶ
        /// </summary>
        public static void OpenCommonTwoButton(CheckType type, string name, Action decide)
        {
            var popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", false, false);
            // If the popup cannot be opened, nothing is shown and decide is never called.
            if (popup == null)
            {
                return;
            }
            // Any type other than AddCheck gets the removal question, and a null name leaves only
            // the question text.
            string body = type == CheckType.AddCheck ? name + "に権限を付けますか？" : name + "の権限を外しますか？";
            popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), body,
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"), decide, true, ""),
                new Common2ButtonPopup.Param(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"), null, true, ""));
        }
    }
}
