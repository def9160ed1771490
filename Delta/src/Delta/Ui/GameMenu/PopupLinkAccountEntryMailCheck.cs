/*
 * Keeps the address and password from Initialize for the popup shown when the account link
 * finishes. OKButton closes the popup, records the address for authentication, and logs in with
 * the same credentials. Decision retries the link and ignores its outcome.
 */
using Delta.Core.Language;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Network.WebRequest;

namespace Delta.Ui.GameMenu
{
    /// @~japanese
    /// <summary>
    /// Account連携完了時に表示するポップアップを表示するクラス。
    /// </summary>
    public class PopupLinkAccountEntryMailCheck : PopupBase
    {
        /// <summary>
        /// Both stay empty until Initialize runs, and both buttons use them exactly as given.
        /// </summary>
        private string mailAddress_ = "";

        private string password_ = "";

        public void Initialize(string mailAddress, string password)
        {
            mailAddress_ = mailAddress;
            password_ = password;
        }

        /// @~japanese
        /// <summary>
        /// 決定処理
        /// </summary>
        public void Decision()
        {
            DeltaWorldLinkHandler.AccountLinkRetry(mailAddress_, password_, false, () => { return; }, (errorCode, errorContainer) => { return; });
        }

        /// @~japanese
        /// <summary>
        /// OKボタン
        /// </summary>
        ///
        /// @~english
        /// <summary>
        /// OK button process
        /// </summary>
        public void OKButton()
        {
            //連携完了ポップアップを閉じる
            Close();

            // The address is recorded before Login is called.
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.SetAuthMailAddress(mailAddress_);

            //ログイン画画面でのログインを実行する
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.Login(mailAddress_, password_);
        }
    }
}
