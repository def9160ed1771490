/*
 * Drives account linkage from the game menu. Open asks the server for the link state of the
 * verification mail, stores that mail in authMailAddress_ and, depending on the returned status,
 * opens the entry popup, the not-verified prompt or a popup showing the verified mail. Login sends
 * the entered mail and password to the server only when the entered mail equals that stored mail.
 * On success it saves the token and link credentials and turns auto login off; on failure
 * ErrorLogin picks the message. The not-verified prompt's OK button calls Login again, so
 * mailAddress_ and password_ act as retry state shared by these methods.
 */
using Delta.Ui.Common;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Avatar;

namespace Delta.Ui.GameMenu
{
    public class AccountLinkageManager : SingletonMonoBehaviour<AccountLinkageManager>
    {
        /// <summary>
        /// The mail the server reported for verification, or the one given to SetAuthMailAddress.
        /// Login compares the entered mail against it. While it is "", any non-empty entered mail
        /// counts as a mismatch.
        /// </summary>
        private string authMailAddress_ = "";
        public string authMailAddress
        {
            get { return this.authMailAddress_; }
        }
        private const string LIMITMOVE_TEXT = "accountLinkageManager";

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
           
        }

        /// <summary>
        /// onClose becomes the entry popup's leave callback for status 0 and is invoked right after
        /// the popup for statuses 1 and 2. It is not invoked for a non-OK result, a request failure
        /// or when easy login is disabled.
        /// </summary>
        public void Open(System.Action onClose = null)
        {
            // 空文字で初期化しておく
            authMailAddress_ = "";

            // With easy login disabled, Open does nothing beyond clearing the stored verification
            // mail above.
            if (AppConfig.EasyLoginEnabled)
            {
                // ログインIDリンク確認処理
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(

                    "account/mail_link_check",
                    WebRequestManager.ReceiveType.Json, AccountMailLinkCheckContainer.GetRequestData(),
                    () =>
                    {
                        // 成功時
                        AccountMailLinkCheckResponse responseJson_ = AccountMailLinkCheckContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);
                        // The result must equal "OK" exactly; any other value shows the server's
                        // error message and code instead.
                        if (responseJson_.__bas.result == "OK")
                        {
                            // 認証で使うメールアドレスを格納しておく
                            authMailAddress_ = responseJson_.__dat.mail;
                            // メール認証が初期化されているかどうか
                            if (responseJson_.__dat.mailStatus == 0)// 利用規約を保存していない場合は 0
                            {
                                // 「ログインIDリンク確認処理」ポップアップを生成し、入力欄を初期化
                                PopupEntryIW popupLinkId = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", true) as PopupEntryIW;
                                popupLinkId.SetMode(PopupEntryIW.Mode.Link);
                                popupLinkId.leaveActionCallback = onClose;
                            }
                            else if (responseJson_.__dat.mailStatus == 1)// メール認証に失敗している場合は 1
                            {
                                // Open does not touch mailAddress_ or password_, so the prompt's
                                // wording depends on whether credentials from an earlier Login
                                // call are still stored.
                                ShowEmailVerificationIsNotCompleted();
                                onClose?.Invoke();
                            }
                            else if (responseJson_.__dat.mailStatus == 2)// 認証済みは 2
                            {
                                // 「ログインID」ポップアップを生成し、登録済メールアドレスの表示
                                string authorizedMailAddress = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_1_1");
                                // The body becomes the localized text, one blank line, then the
                                // stored verification mail on its own line.
                                authorizedMailAddress += string.Format("\n\n{0}", authMailAddress_);
                                PopupCommonOk popupCommon = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                                popupCommon.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), authorizedMailAddress);
                                onClose?.Invoke();
                            }
                        }
                        else
                        {
                            ErrorPopup.CreateTypeAPI(responseJson_.__err.errMsg, responseJson_.__err.errCode);
                        }
                    },
                    (int errorCode, ErrorContainer errorContainer) =>
                    {
                        // 失敗時
                        SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                        // Input blockers are closed before the link handler deals with the failure
                        // code and container.
                        DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer);
                    });
            }
        }

        /// <summary>
        /// 認証に使うメアド格納用処理(※元のソースはリンク時)
        /// </summary>
        public void SetAuthMailAddress(string mailAddress)
        {
            // Lets callers supply the verification mail when Open's server check did not set it,
            // replacing any earlier value.
            authMailAddress_ = mailAddress;
        }

        /// <summary>
        /// Entered credentials kept between calls so the prompt's OK button can retry Login. They
        /// are cleared after a mail mismatch and after error -32003, and kept after -32006.
        /// </summary>
        private string mailAddress_ = "";
        private string password_ = "";

        /// <summary>
        /// ログイン
        /// </summary>
        public void Login(string mailAddress, string password)
        {
            // Both values are stored before calling Login() so that later retries from the prompt
            // reuse them.
            this.mailAddress_ = mailAddress;
            this.password_ = password;
            Login();
        }

        /// <summary>
        /// ログイン
        /// </summary>
        public void Login()
        {
            // ログインデータが入力されていない場合
            if (string.IsNullOrEmpty(mailAddress_) || string.IsNullOrEmpty(password_))
            {
                // If either field is empty, no request is sent; only the login popup opens, and
                // the method stops here.
                PopupLoginAccount loginAccountPopup = PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false) as PopupLoginAccount;
                return;
            }

            // The comparison is ordinal and case-sensitive, so two mails that differ only in
            // letter case take the mismatch branch.
            if (authMailAddress_ != mailAddress_) // 認証に使ったメールアドレスと、ログインしようとしてるメールが同じか
            {
                // 違ってた場合

                string notAuthenticatedMessage = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_2_1");
                // The OK callback clears both fields before showing the prompt. That prompt
                // therefore shows its empty-credentials text, and its OK button leads back through
                // Login() to the login popup.
                PopupCommonOk popupCommon2 = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                popupCommon2.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    notAuthenticatedMessage, () =>
                    {
                        mailAddress_ = "";
                        password_ = "";
                        // メール認証が完了していない場合のメッセージ表示を行う
                        ShowEmailVerificationIsNotCompleted();
                    });
            }
            else
            {
                // 認証に使ってたら一応次に行く

                // AccountLinkageアイコンクリック後、リンク用のログインIDを入力しOKボタンクリック時に制限プレイを実装
                // エラーのパターン
                // ① -32006：入力されたメールアドレス宛にメールが送信されていない
                // ② -32003：入力されたログインIDのメールアドレスが認証できない（パスワードが違う/該当データがない）
                // 
                // 以下引用 処理シーケンス
                // ２．ログイン処理
                // ①ユーザー登録時に登録したログインID、パスワードをリンク機能用移行ツールへのログイン情報として利用し、
                // 　退会済みのユーザーアカウント情報及びキャラクター情報を連携サーバーから取得、現行サーバーへ登録(プレゼント、ワープロデータ含む)
                // ②旧サーバーデータの取得時にアカウント情報が存在しない場合は、通常通りログイン処理を実施
                // ③旧サーバーデータが取得できる場合は、アカウント情報と実行時に実施したディバイス取得をマージし、
                // 　新規情報として現行サーバーへ登録
                // ④リンク完了後自動ログインを無効とし「リンクに成功しました。再度ログインを実施してください」メッセージ表示
                SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front, 0.0f);
                // Input is blocked just before this request until either callback runs CloseAll.
                // The device data's password and location go into the request together with the
                // entered mail and password.
                Delta.Avatar.UserInfomation.DeviceData deviceData_ = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.DeviceInfo.GetData();
                SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(

                        "login_pc",
                        WebRequestManager.ReceiveType.Json, LoginPcContainer.GetRequestData(deviceData_.password, deviceData_.location, mailAddress_, password_),
                        () =>
                        {
                            // 成功時
                            SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();

                            LoginPcData response_ = LoginPcContainer.GetResponse().__dat;

                            // The new token is kept in the in-memory login info and is also
                            // written to the environment save data below.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.accountToken = response_.accountToken;

                            // The entered mail and password are saved as the link login data, so
                            // they outlive this manager's fields.
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountName = mailAddress_;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.accountPassword = password_;
                            SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.linkLoginData.Save();

                            // Auto login is turned off in memory first; the saved flag then copies
                            // that value, so the next start needs a manual login.
                            AppConfig.AutoLoginEnabled = false;
                            SaveDataManager.SetBool_Environment("AutoLoginEnabled", AppConfig.AutoLoginEnabled);
                            SaveDataManager.SetString_Environment("AccountToken", response_.accountToken);
                            // Called last, after both environment setters have run.
                            SaveDataManager.Save_Environment();

                            string linkSuccessMessage = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_3_1");
                            PopupCommonOk popupCommon3 = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                            popupCommon3.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                                linkSuccessMessage);
                        },
                        (int errorCode, ErrorContainer container) =>
                        {
                            SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                            // The blocker is already closed here, before ErrorLogin opens its
                            // popups.
                            ErrorLogin(errorCode, container);
                        });
            }
        }

        /// <summary>
        /// Handles the two known login error codes itself and passes every other code to the
        /// default handler. After -32006 the credentials stay, so the prompt shows its second text
        /// and OK retries with the same values. After -32003 they are cleared.
        /// </summary>
        void ErrorLogin(int errorCode, ErrorContainer container)
        {
            // エラーになったら

            // -32006：入力されたメールアドレス宛にメールが送信されていない
            if (errorCode == -32006)
            {
                // エラーポップアップ解放
                ShowEmailVerificationIsNotCompleted();
                // Pending web requests are cleared in both handled cases; the default branch
                // leaves them alone.
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
            }
            // -32003：入力されたログインIDのメールアドレスが認証できない（パスワードが違う/該当データがない）
            else if (errorCode == -32003)
            {
                // エラーポップアップ解放
                string errorMessage = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_4_1");
                PopupCommonOk popupCommon = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", false) as PopupCommonOk;
                popupCommon.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                    errorMessage);
                SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                // Clearing here makes the next Login() call open the login popup instead of
                // resending the rejected credentials.
                mailAddress_ = "";
                password_ = "";
            }
            // その他
            else
            {
                // Any other code, including a general network failure, goes to the shared default
                // handling.
                WebRequestManager.DefaultFailureHandling(errorCode, container);
                
            }
        }

        /// <summary>
        /// メール認証が完了していません
        /// </summary>
        void ShowEmailVerificationIsNotCompleted()
        {
            // The prompt has three buttons: OK retries Login(), cancel does nothing, and the third
            // opens the entry popup in Link mode without closing this prompt.
            string okMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm");
            string displayMsg = "";
            // The body text depends on the stored credentials. If either is empty, the first text
            // is used; if both are set, the second.
            if (string.IsNullOrEmpty(mailAddress_) || string.IsNullOrEmpty(password_))
            {
                displayMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_5_1");
            }
            else
            {
                displayMsg = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_5_2");
            }

            (PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_3Button2", false)as Common3ButtonPopup)?.Initialize(
                title: okMsg,
                body: displayMsg,
                  new Common3ButtonPopup.Param(
                      _title: Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_ok"),
                      _action: () =>
                      {
                          // Retries with the stored fields. If they are empty this opens the login
                          // popup; if they are set but still mismatch, the mismatch popup appears
                          // again.
                          Login();
                      },
                      close: true,
                      _se: "se_common_ok"
                  ),
                  new Common3ButtonPopup.Param(
                      _title: Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_button_cancel"),
                      _action: () =>
                      {

                      },
                      close: true,
                      _se: "se_common_cancel"
                      ),
                  new Common3ButtonPopup.Param(
                      _title: Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_accountlinkagemanager_6_1"),
                      _action: () =>
                      {
                          // アカウント作成画面に遷移
                          (PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup",false) as PopupEntryIW).SetMode(PopupEntryIW.Mode.Link);
                      },
                      close: false,
                      _se: "se_common_ok"
                  )
                  );
        }
    }
}
