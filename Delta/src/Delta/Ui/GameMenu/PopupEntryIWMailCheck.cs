/*
 * Keeps the six registration values passed to Initialize and localizes the popup's labels.
 * Decision asks DeltaWorldLinkHandler.AccountLinkRetry to retry the link with the stored address
 * and password. OKButton records the address for the login check, opens the account login popup
 * and closes this one. Every field starts empty, so Initialize must run before either button does
 * anything useful; PopupLinkIWVerification.SuccesEntry opens this popup and calls it.
 */
using System;
using Delta.Core.Language;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Delta.Core.Utility;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Network.WebRequest;

namespace Delta.Ui.GameMenu
{
    /// @~japanese
    /// <summary>
    /// lifeでのアカウント登録ポップアップクラス
    /// </summary>
    public class PopupEntryIWMailCheck : PopupBase
    {
        /// <summary>
        /// Serialized so the values show in the Inspector; Initialize overwrites all six.
        /// </summary>
        [Header("lifeでの氏名"), SerializeField] private string lifeName = "";

        [Header("メールアドレス"), SerializeField] private string mailAddress = "";

        [Header("パスワード"), SerializeField] private string passWord = "";

        [Header("lifeでの会社名・団体名・学校名"), SerializeField] private string lifeOffice = "";

        [Header("lifeでの部署名"), SerializeField] private string lifeDepartment = "";

        [Header("lifeでの役職名"), SerializeField] private string lifePosition = "";

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP))]
        UnityEngine.UI.Text[] localizeTexts;

        public void Initialize(string lifename, string mailaddress, string password, string lifeoffice, string lifedepartment, string lifeposition)
        {
            // Labels are localized on every Initialize call, before the fields are set.
            Singleton<Delta.Core.Language.LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYMAILCHECKPOPUP)));
            lifeName = lifename;
            mailAddress = mailaddress;
            passWord = password;
            lifeOffice = lifeoffice;
            lifeDepartment = lifedepartment;
            lifePosition = lifeposition;
        }

        /// @~japanese
        /// <summary>
        /// 決定処理
        /// </summary>
        public void Decision()
        {
            // Both callbacks return at once, so this popup takes no step of its own on success or
            // failure.
            DeltaWorldLinkHandler.AccountLinkRetry(mailAddress, passWord, false, () => { return; }, (errorCode, errorContainer) => { return; });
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
            // The address just registered is the one the login checks against, as after a link.
            SingletonMonoBehaviour<AccountLinkageManager>.Instance.SetAuthMailAddress(mailAddress);
            // The login popup is opened before this popup closes.
            PopupLoginAccount popLogin = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup") as PopupLoginAccount;
            Close();

        }
    }
}
