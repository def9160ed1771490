using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ログイン画面: mail address and password of the own service. Login runs through
    /// AccountLinkageManager, which reopens this popup when either field is empty.
    /// </summary>
    public class PopupLoginAccount : PopupBase
    {
        [SerializeField]
        private InputField mailAddressInput;

        [SerializeField]
        private InputField passwordInput;

        /// <summary>
        /// ログインボタン
        /// </summary>
        public void LoginButton()
        {
            Close();
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.Login(mailAddressInput.text, passwordInput.text);
        }

        /// <summary>
        /// 新規登録に移るボタン
        /// </summary>
        public void MoveEntry()
        {
            Close();
            PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup", false, false);
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public void Cancel()
        {
            Close();
        }
    }
}
