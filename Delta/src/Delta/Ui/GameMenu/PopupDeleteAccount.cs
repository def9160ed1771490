/*
 * Deletes the user's account. The user types the password twice, Update enables the delete button
 * only while both entries match, and OnDelete asks for confirmation before DeleteAccount posts the
 * first entry to the server. On an OK result it disables auto login, removes the stored tokens and
 * device credentials for both registration modes, saves, resets the in-memory device info and
 * sends the user back to the title through a notice popup. Any other result, or a request error,
 * shows a failure notice whose callback clears both password fields.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アカウント削除ポップアップ1_ユーザ入力チェック機能
    /// </summary>
    public class PopupDeleteAccount : PopupBase
    {
        private const int PASSWORD_MIN = 6;
        private const int PASSWORD_MAX = 30;

        /// <summary> タイトル </summary>
        [SerializeField]
        private Text title;

        /// <summary> 説明 </summary>
        [SerializeField]
        private Text info;

        /// <summary> パスワード1 </summary>
        [SerializeField]
        private Text text_pass1;

        /// <summary> パスワード2 </summary>
        [SerializeField]
        private Text text_pass2;

        /// <summary> error </summary>
        [SerializeField]
        private Text text_pass1_error1;

        /// <summary> error </summary>
        [SerializeField]
        private Text text_pass2_error1;

        /// <summary> error </summary>
        [SerializeField]
        private Text text_pass2_error2;

        /// <summary> アカウント削除 </summary>
        [SerializeField]
        private Text text_deleteAccount;

        /// <summary> キャンセル </summary>
        [SerializeField]
        private Text text_cancel;

        /// <summary> アカウント削除(Button) </summary>
        [SerializeField]
        private Button button_deleteAccount;

        /// <summary> パスワード1 </summary>
        [SerializeField]
        private InputField passwordInput1;

        /// <summary> パスワード2 </summary>
        [SerializeField]
        private InputField passwordInput2;

        /// <summary>
        ///  エラー表示初期化
        /// </summary>
        private void ResetError()
        {
            // Hides every error label, skipping unassigned ones, so the popup opens with no error
            // shown until Update decides otherwise.
            Text[] errorList =
            {
                text_pass1_error1,
                text_pass2_error1,
                text_pass2_error2
            };

            foreach (Text e in errorList)
            {
                if (e != null)
                {
                    e.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills every label from localized UI text; unlike ResetError these fields are not
        /// null-checked, so each must be assigned.
        /// </summary>
        private void Start()
        {
            title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_title");
            info.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_info");
            text_pass1.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass1");
            text_pass2.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2");
            text_pass1_error1.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass1_error1");
            text_pass2_error1.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2_error1");
            text_pass2_error2.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_pass2_error2");
            text_deleteAccount.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_text_deleteAccount");
            text_cancel.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_text_text_cancel");


            // Errors are hidden after their texts are set. Focus handling is then registered for
            // this object and, outside cloud gaming, the first password field takes focus.
            ResetError();

            // 入力フォーカスを登録
            InputFocusController.Initialize(this.gameObject);
            if (!AppConfig.IsCloudGaming)
            {
                passwordInput1.ActivateInputField();
            }
        }

        /// <summary>
        ///  削除ボタンタップ
        /// </summary>
        public void OnDelete()
        {
            // Nothing is deleted here: the confirm popup's yes button calls DeleteAccount, its no
            // button has no action, and both close the dialog.
            Common2ButtonPopup popup = PopupManager.Instance.OpenPopup<Common2ButtonPopup>("Prefab/Menu/_Main/PopupCommon_2Button", isAnimation: true);

            var param1 = new Common2ButtonPopup.Param(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_yes"),
                () => {
                    DeleteAccount();
                },
                close: true);
            var param2 = new Common2ButtonPopup.Param(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_no"),
                null,
                close: true);

            popup.Initialize(
                Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_confirm"),
                param1,
                param2,
                1000);
        }

        /// <summary>
        ///  アカウント削除
        /// </summary>
        private void DeleteAccount()
        {
            // Input is blocked on the front layer for the duration of the request; the success and
            // error callbacks both close all blockers first.
            SingletonMonoBehaviour<ClickBlocker>.Instance.Open(ClickBlocker.LayerId.Front);

            BaseRequestData requestData = new BaseRequestData();
            // Only the first field is sent, because Update already required it to equal the second
            // before the button could be pressed.
            requestData.AddField("account_password", this.passwordInput1.text);

            SingletonMonoBehaviour<WebRequestManager>.Instance.StartRequest(
                "account/delete",
                WebRequestManager.ReceiveType.Json,
                requestData,
                () => {
                    SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();
                    DeleteAccountContainer container = DeleteAccountContainer.GetResponse(SingletonMonoBehaviour<WebRequestManager>.Instance.JsonText);

                    // Only the exact string OK counts as success; any other result, including an
                    // empty one, goes to the failure notice.
                    if (container.__dat.result == "OK")
                    {
                        // 自動ログインを無効に
                        AppConfig.AutoLoginEnabled = false;
                        // The disabled auto-login flag is written to environment save data, which
                        // Save_Environment flushes below.
                        SaveDataManager.SetBool_Environment(nameof(AppConfig.AutoLoginEnabled), AppConfig.AutoLoginEnabled);

                        // 自動ログイン用キーを削除
                        SaveDataManager.DeleteKey_Environment("AccountToken");
                        SaveDataManager.DeleteKey_Environment("CharacterUuid");

                        // アカウントログイン用データを初期化
                        SaveDataManager.DeleteKey_Environment(string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.AccountRegistrationMode.Auto));
                        SaveDataManager.DeleteKey_Environment(string.Format("Delta_DevicePassword_{0}", DeviceTypeManager.AccountRegistrationMode.Auto));
                        SaveDataManager.DeleteKey_Environment(string.Format("Delta_DeviceUUID_{0}", DeviceTypeManager.AccountRegistrationMode.Manual));
                        SaveDataManager.DeleteKey_Environment(string.Format("Delta_DevicePassword_{0}", DeviceTypeManager.AccountRegistrationMode.Manual));
                        // After the keys for both Auto and Manual modes are deleted, the keys for
                        // the current mode are written back with empty values, so that mode reads
                        // an empty UUID and password rather than a missing key.
                        SaveDataManager.SetString_Environment(string.Format("Delta_DeviceUUID_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), string.Empty);
                        SaveDataManager.SetString_Environment(string.Format("Delta_DevicePassword_{0}", SingletonMonoBehaviour<DeviceTypeManager>.Instance.accountRegistrationMode), string.Empty);

                        // A single save commits all the deletions and writes above.
                        SaveDataManager.Save_Environment();

                        // The in-memory device info is reset so that it matches the wiped save
                        // data.
                        UserInfoManager.Instance.UserInfo.DeviceInfo.Initialize();

                        // メンテナンスチェックフラグを落とす
                        AppConfig.MaintenanceCheckEnabled = false;

                        // The success notice opens without animation, and the callback passed to
                        // it calls BackToTitle.
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", isAnimation: false);
                        popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupdeleteaccount_1_1"), Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_deleted"),
                            null,
                            () => {
                                SingletonMonoBehaviour<MainScene>.Instance.BackToTitle();
                            }, isCloseButtonEnabled: true);
                    }
                    else
                    {
                        // The server answered, but not with OK. The notice's callback clears both
                        // password fields, which also makes Update disable the button again.
                        PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", isAnimation: true);
                        popup.Initialize(
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                            Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_failed"),
                            () => {
                                // パスワードをクリア
                                this.passwordInput1.text = "";
                                this.passwordInput2.text = "";
                            },
                            isCloseButtonEnabled: true);
                    }
                },
                (code, error) => {
                    // Transport or HTTP failure: the same notice as a rejected result is shown,
                    // and pending requests are cleared after it opens.
                    SingletonMonoBehaviour<ClickBlocker>.Instance.CloseAll();

                    PopupCommonOk popup = PopupManager.Instance.OpenPopup<PopupCommonOk>("Prefab/Menu/_Main/PopupCommon_ok", isAnimation: true);
                    popup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"),
                        Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_del_account_delete_failed"),
                        () => {
                            // パスワードをクリア
                            this.passwordInput1.text = "";
                            this.passwordInput2.text = "";
                        },
                        isCloseButtonEnabled: true);

                    // 通信キャンセル
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                });
        }
        /// <summary>
        /// 戻るを押した時
        /// </summary>
        public void OnCancel()
        {
            // Closes without sending anything.
            Close();
        }

        /// <summary>
        /// Recomputes the button state every frame from the two fields; nothing happens if the
        /// button is not assigned.
        /// </summary>
        private void Update()
        {
            // ボタンの有効/無効
            if (button_deleteAccount != null)
            {
                // 文字入力チェック
                if (string.IsNullOrEmpty(passwordInput1.text)
                    && string.IsNullOrEmpty(passwordInput2.text))
                {
                    // Both fields empty disables the button. Exactly one empty field falls through
                    // to the length test, where the lengths differ.
                    button_deleteAccount.interactable = false;
                    return;
                }

                // The mismatch error appears only once the lengths are equal. For example, "abc"
                // and "abd" are both length 3 but differ, so the button is off and the error
                // shows. "abc" and "ab" skip this block, so the button is off and the error is
                // hidden. "abc" and "abc" enable the button and hide the error.
                if (passwordInput1.text.Length == passwordInput2.text.Length)
                {
                    // パスワードが一致しているかどうか
                    bool fg = passwordInput1.text.Equals(passwordInput2.text);
                    // 有効/無効
                    button_deleteAccount.interactable = fg;

                    // エラー表示チェック
                    text_pass2_error1.gameObject.SetActive(!fg);
                    return;
                }

                button_deleteAccount.interactable = false;
                text_pass2_error1.gameObject.SetActive(false);
            }
        }
    }
}
