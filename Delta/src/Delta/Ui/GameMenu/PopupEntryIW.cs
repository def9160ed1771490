/*
 * Account registration form. It checks a mail address and a password typed twice, plus extra
 * profile fields for the Life project, then either hands the input to a verification popup or
 * sends a create or link request through DeltaWorldLinkHandler. SetMode must run before Start,
 * which chooses the description frame for Create or Link. The Restrict* input handlers filter
 * characters and call InputTextCheck to gate the entry button, while TryEntry runs the full check
 * on submit. A waiting popup covers each request. Success closes every popup and opens the
 * matching mail-check popup, and most failures lead to Retry, which reopens a fresh copy of this
 * form.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Webview;

using Delta.Ui.Common;
using Delta.Ui.Common.Loading;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class PopupEntryIW : Common.PopupBase
    {
        /// <summary>
        /// Chosen through SetMode. A field left unset reads as Create, the first member.
        /// </summary>
        public enum Mode
        {
            Create, // 新規。
            Link    // メールアドレスが未登録状態のアカウント。
        }

        /// <summary>
        /// Inclusive password length bounds. TryEntry uses them, and Init writes them into the
        /// password hint, so lengths 6 to 30 pass.
        /// </summary>
        private const int PASSWORD_MIN = 6;
        private const int PASSWORD_MAX = 30;

        [SerializeField]
        Text warningLifeName;
        [SerializeField]
        Text warningAddressEmpty;
        [SerializeField]
        Text warningPasswordOut;
        [SerializeField]
        Text warningMismatch;
        [SerializeField]
        Text warningLifeOffice;
        [SerializeField]
        InputField lifeNameInput;
        [SerializeField]
        InputField mailAddressInput;
        [SerializeField]
        InputField passwordInput;
        [SerializeField]
        InputField passConfirmationInput;
        [SerializeField]
        InputField lifeOfficeInput;
        [SerializeField]
        InputField lifeDepartmentInput;
        [SerializeField]
        InputField lifePositionInput;

        [SerializeField]
        UiColliderButton termsOfServiceButton;
        [SerializeField]
        Button entryButton;
        [SerializeField]
        GameObject cancelButton;
        [SerializeField]
        GameObject descriptionFrame1;
        [SerializeField]
        GameObject descriptionFrame2;
        List<Text> texts = new List<Text>();

        /// <summary>
        /// Validation flags. TryEntry resets and recomputes them all, InputTextCheck recomputes
        /// them from empty-field checks, and any true flag blocks submission or keeps the entry
        /// button disabled.
        /// </summary>
        bool addressWarning = false;
        bool passwordWarning = false;
        bool mismatchWarning = false;

        bool lifenameWarning = false;
        bool lifeofficeWarning = false;

        /// <summary>
        /// Red marks a hint whose requirement is unmet; half-transparent black marks it as met.
        /// </summary>
        Color redcolor = new Color(0.9f, 0.35f, 0.33f, 1.0f);
        Color graycolor = new Color(0.0f, 0.0f, 0.0f, 0.5f);

        /// <summary>
        /// Set once TryEntry passes validation and never cleared in this class, so later submits on
        /// the same instance are ignored.
        /// </summary>
        bool accepted_ = false;
        Color entryButtonColor;
        [SerializeField]
        RectTransform termsOfService;

        // lifeの時だけ表示するオブジェクト
        [Header("Lifeの時だけ表示するオブジェクト格納用")]
        [SerializeField]
        GameObject[] lifeObjects;

        /// <summary>
        /// Matched to the TEXT_UI_NEWACCOUNTENTRYPOPUP names, which Init passes to
        /// LocalizeTextManager together with this array.
        /// </summary>
        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYPOPUP))]
        private Text[] localizeTexts;
        /// <summary>
        /// Invoked from LeaveAction as soon as closing starts, before the close animation finishes.
        /// </summary>
        public Action leaveActionCallback;

        private Mode mode_;

        /// <summary>
        /// The processing popup shown while a request is in flight; it is null when none is open.
        /// </summary>
        private Common0ButtonPopup waitingPopup_;

        /// <summary>
        /// Must be called before Start runs, because Start and TryEntry read mode_ to pick frames
        /// and requests.
        /// </summary>
        public void SetMode(Mode mode)
        {
            mode_ = mode;
        }

        void Start()
        {
            // Life-only objects are shown for the Life project and hidden otherwise, and null
            // entries are skipped.
            if (lifeObjects != null)
            {
                for (int i = 0; i < lifeObjects.Length; i++)
                {
                    if (lifeObjects[i] != null)
                    {
                        if (AppConfig.projectId == AppConfig.ProjectId.Life)
                        {
                            lifeObjects[i].SetActive(true);
                        }
                        else
                        {
                            lifeObjects[i].SetActive(false);
                        }
                    }
                }
            }

            // For English, the terms-of-service link moves to a fixed local position and keeps its
            // current world z.
            if (ApplicationLanguage.Instance.Language == ApplicationLanguage.Instance.Code.GetCode(SystemLanguage.English))
            {
                termsOfService.localPosition = new Vector3(195, -19, termsOfService.transform.position.z);
            }

            // The Chemistry project disables the terms-of-service button component.
            if (AppConfig.projectId == AppConfig.ProjectId.Chemistry)
            {
                termsOfServiceButton.enabled = false;
            }

            if ((mode_ == Mode.Create))
            {
                descriptionFrame1.SetActive(true);
                descriptionFrame2.SetActive(false);
            }
            else if (mode_ == Mode.Link)
            {
                descriptionFrame1.SetActive(false);
                descriptionFrame2.SetActive(true);
                this.localizeTexts[32].text = ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_3_1");
            }

            // Starts disabled; InputTextCheck then enables it only if the required fields already
            // hold text. After Retry the password fields are empty, so it stays off.
            entryButton.interactable = false;

            InputTextCheck();

            // Submitting from any input field runs TryEntry, so the Enter key has the same effect
            // as the entry button.
            InputFocusController.Initialize(
                gameObject,
                (inputField) => // 入力中の不具合、もしくは入力に関する警告を出したい場合は、ここを参照して下さい
                {
                    TryEntry();
                });

            if (!AppConfig.IsCloudGaming) // クラウドゲーミングの場合Chrome経由となるので↑の自動的にフォーカスを当てるのは悪さする
            {
                mailAddressInput.ActivateInputField();
            }
        }

        /// <summary>
        /// Devices ordered below WebVR, or any device in 3D UI mode, get the visible cancel button.
        /// Other devices get a cancel screen that closes the popup instead.
        /// </summary>
        protected override IEnumerator Init()
        {
            if (SingletonMonoBehaviour<DeviceTypeManager>.Instance.device < DeviceTypeManager.Device.WebVR ||
                SingletonMonoBehaviour<DeviceTypeManager>.Instance.ui3D)
            {
                cancelButton.SetActive(true);
            }
            else
            {
                PopupManager.Instance.CreateCancelScreen(transform, () => { Close(); });
            }

            Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_NEWACCOUNTENTRYPOPUP)));

            // The password hint is formatted with its bounds, so 6 and 30 are substituted into the
            // localized text.
            if (warningPasswordOut != null)
            {
                var language = warningPasswordOut?.GetComponent<Text>() ?? null;
                if (language != null)
                {
                    language.text = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_2_1"), PASSWORD_MIN.ToString(), PASSWORD_MAX.ToString());
                }
            }

            yield return null;
        }

        /// <summary>
        /// 入力完了後や決定ボタンを直接押した時に呼ばれる処理。
        /// これを各入力項目のeventTrigger.onSubmitにセットする事で、
        /// エンターキー、リターンキー押下時に、オンサブミットを通知する。
        /// （onSubmitイベントのパラメータが親到達前に消費している様に見えるので全体でやる）
        /// ただし、文字入力以外で決定ボタンを押さないと処理されない。
        /// </summary>
        public void TryEntry()
        {
            if (accepted_)
            {//決定し終えているならもう動作させない
                return;
            }

            // All flags are reset first, so the result of an earlier attempt cannot carry into
            // this one.
            addressWarning = false;
            passwordWarning = false;
            mismatchWarning = false;

            lifenameWarning = false;
            lifeofficeWarning = false;

            // Life project only: name and office must be non-empty, and their hints turn red or
            // gray to match.
            if ((AppConfig.projectId == AppConfig.ProjectId.Life))
            {
                if (string.IsNullOrEmpty(lifeNameInput.text))
                {
                    lifenameWarning = true;
                }
                if (string.IsNullOrEmpty(lifeOfficeInput.text))
                {
                    lifeofficeWarning = true;
                }
                if (warningLifeName != null)
                {
                    warningLifeName.gameObject.SetActive(true);
                    if (lifenameWarning)
                    {
                        warningLifeName.color = redcolor;
                    }
                    else
                    {
                        warningLifeName.color = graycolor;
                    }
                }
                if (warningLifeOffice != null)
                {
                    warningLifeOffice.gameObject.SetActive(true);
                    if (lifeofficeWarning)
                    {
                        warningLifeOffice.color = redcolor;
                    }
                    else
                    {
                        warningLifeOffice.color = graycolor;
                    }
                }
            }

            // Only an empty address sets addressWarning. A non-empty address that fails
            // IsMailAddress still passes here and only turns its hint red below.
            if (string.IsNullOrEmpty(mailAddressInput.text))
            {
                addressWarning = true;
            }

            // Length is checked first, and the match with the confirmation is tested only when the
            // length is within 6..30. For example, "abc" sets passwordWarning, while "abcdef" with
            // confirmation "abcdeg" sets mismatchWarning.
            if (passwordInput.text.Length < PASSWORD_MIN
                || passwordInput.text.Length > PASSWORD_MAX)
            {
                passwordWarning = true;
            }
            else if (!passwordInput.text.Equals(passConfirmationInput.text))
            {
                mismatchWarning = true;
            }

            if (warningAddressEmpty != null)
            {
                warningAddressEmpty.gameObject.SetActive(true);
                if (string.IsNullOrEmpty(mailAddressInput.text) || !IsMailAddress(mailAddressInput.text))
                {
                    warningAddressEmpty.color = redcolor;
                }
                else
                {
                    warningAddressEmpty.color = graycolor;
                }
            }

            // The password and mismatch hints are shown in red on every attempt, whatever the
            // flags say.
            if (warningPasswordOut != null)
            {
                warningPasswordOut.gameObject.SetActive(true);
                warningPasswordOut.color = redcolor;
            }

            if (warningMismatch != null)
            {
                warningMismatch.gameObject.SetActive(true);
                warningMismatch.color = redcolor;
            }


            // Any failure wipes both password fields so they must be typed again; all other fields
            // are kept.
            if (addressWarning ||
                passwordWarning ||
                mismatchWarning ||
                lifenameWarning ||
                lifeofficeWarning)
            {
                passwordInput.text = string.Empty;
                passConfirmationInput.text = string.Empty;
            }
            else
            {
                // Set before any request or popup is started, so a second Enter press cannot send
                // twice.
                accepted_ = true;

                if ((mode_ == Mode.Create))
                {
                    //VerificationPopupにinput文を渡す
                    if (AppConfig.projectId == AppConfig.ProjectId.Life)
                    {

                        // For Life, the input goes to the verification popup and this form closes;
                        // no request is sent from this method.
                        var verificationPopup = (PopupLinkIWVerification)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryVerificationPopup", false);
                        verificationPopup.Initialize(
                            lifeNameInput.text,
                            mailAddressInput.text,
                            passwordInput.text,
                            lifeOfficeInput.text,
                            lifeDepartmentInput.text,
                            lifePositionInput.text);
                        Close();
                    }
                    else
                    {
                        // Other projects send the create request directly. SuccesEntry or
                        // CreateFailedEntry handle the outcome, and the waiting popup opens once
                        // the call has been issued.
                        DeltaWorldLinkHandler.AccountCreateLink(
                            mailAddressInput.text,
                            passwordInput.text,
                            true,
                            SuccesEntry,
                            CreateFailedEntry);

                        OpenWaitingPopup();
                    }
                }
                else if (mode_ == Mode.Link)
                {
                    // 未登録で終わったLINK処理の場合は、新しい方を使用しない。
                    if (string.IsNullOrEmpty(SingletonMonoBehaviour<AccountLinkageManager>.Instance.authMailAddress))
                    {
                        // With no stored auth address a new mail link is requested; otherwise
                        // AccountMailLinkRetry is used. Both report back through SuccesEntry or
                        // LinkFailedEntry.
                        DeltaWorldLinkHandler.AccountMailLink(
                            mailAddressInput.text,
                            passwordInput.text,
                            SuccesEntry,
                            LinkFailedEntry);
                    }
                    else
                    {
                        DeltaWorldLinkHandler.AccountMailLinkRetry(
                            mailAddressInput.text,
                            passwordInput.text,
                            SuccesEntry,
                            LinkFailedEntry);
                    }

                    OpenWaitingPopup();
                }
            }
        }

        private void OpenWaitingPopup()
        {
            // Shows the processing title with a localized message until CloseWaitingPopup closes
            // it.
            waitingPopup_ = (Common0ButtonPopup)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_0Button", true);
            waitingPopup_.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_processing"),
               Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_8_1"));

        }

        /// <summary>
        /// Closes the waiting popup and passes the callback to its Close. If no waiting popup is
        /// open, the callback runs at once, so the success and failure chains still go on.
        /// </summary>
        private void CloseWaitingPopup(System.Action callback = null)
        {
            if (waitingPopup_ != null)
            {
                waitingPopup_.Close(callback);
                // Cleared so that a later call cannot close the same popup twice.
                waitingPopup_ = null;
            }
            else if (callback != null)
            {
                callback();
            }
        }

        private void SuccesEntry()
        {
            // Order matters: first close the waiting popup, then close every popup including this
            // form, then open the mail-check popup.
            CloseWaitingPopup(() => { PopupManager.Instance.CloseAllPopup(OpenCompleteSend); });
        }

        /// <summary>
        /// Runs after CloseAllPopup yet still reads this instance's input fields to pass them on.
        /// </summary>
        private void OpenCompleteSend()
        {
            if (mode_ == Mode.Create)
            {
                var checkPlayer = (PopupEntryIWMailCheck)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryMailCheckPopup", false);
                // Values are forwarded only when every field reference is set; otherwise the
                // mail-check popup opens without Initialize.
                if (lifeNameInput != null
                    && mailAddressInput != null
                    && passwordInput != null
                    && lifeOfficeInput != null
                    && lifeDepartmentInput != null
                    && lifePositionInput != null)
                {
                    checkPlayer.Initialize(
                        lifeNameInput.text,
                        mailAddressInput.text,
                        passwordInput.text,
                        lifeOfficeInput.text,
                        lifeDepartmentInput.text,
                        lifePositionInput.text);
                }
            }
            else if (mode_ == Mode.Link)
            {
                // Link mode forwards only the address and the password.
                var checkPlayer = (PopupLinkAccountEntryMailCheck)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/LinkAccountEntryMailCheckPopup", false);
                if (mailAddressInput != null
                    && passwordInput != null)
                {
                    checkPlayer.Initialize(
                        mailAddressInput.text,
                        passwordInput.text);
                }
            }
        }


        /// <summary>
        /// Clears the address only for the already-registered-address code, always clears both
        /// password fields, then closes all popups and opens a new entry form prefilled with the
        /// remaining fields. The new instance starts with accepted_ false, so it can submit again.
        /// </summary>
        public void Retry(Mode mode, int errorCode)
        {
            if (-15013 == errorCode/*登録済メールアドレスが入力されました。ご確認の上再度ご入力ください。*/)
            {
                mailAddressInput.text = string.Empty;
            }
            passwordInput.text = string.Empty;
            passConfirmationInput.text = string.Empty;

            PopupManager.Instance.CloseAllPopup(() =>
            {
                var entryPlayer = (PopupEntryIW)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", false);
                entryPlayer.SetAllElement(lifeNameInput.text, mailAddressInput.text, lifeOfficeInput.text, lifeDepartmentInput.text, lifePositionInput.text);
                entryPlayer.SetMode(mode);
            });
        }

        public void CreateFailedEntry(int errorCode, ErrorContainer errorContainer)
        {
            // Create errors all go to the shared failure dialog, which then leads to Retry.
            // The refused request is dropped, so the retried entry's request is the next one sent.
            SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
            DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer, () =>
            {
                Retry(Mode.Create, errorCode);
            });
        }

        /// <summary>
        /// Everything runs after the waiting popup has closed. The logged-in and WWID-change codes
        /// only show an OK message and clear pending requests. The registered-address code shows an
        /// OK message whose button calls Retry. Any other code goes through the shared failure
        /// dialog and then Retry.
        /// </summary>
        public void LinkFailedEntry(int errorCode, ErrorContainer errorContainer)
        {
            CloseWaitingPopup(() =>
            {
                if (errorCode == -32006)//ログイン済み
                {
                    // 現在ログインしているアカウントに戻りましたという表示
                    string str = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_6_1");
                    string desc = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_6_2");
                    var okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    okPopup.Initialize(str, desc);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else if (errorCode == -15013)//登録済メールアドレス
                {
                    // すでに登録かぶっているときのポップアップ
                    string str = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_4_1"), mailAddressInput.text);
                    var okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    okPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), str, () => { this.Retry(Mode.Link, errorCode); });
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else if (errorCode == -32004)//WWIDを付け替える場合に起こるエラー
                {
                    string str = string.Format(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupentryiw_5_1"), mailAddressInput.text);
                    var okPopup = (PopupCommonOk)PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok");
                    okPopup.Initialize(Singleton<ApplicationLanguage>.Instance.Localiz.GetSystemText("text_system_common_confirm"), str);
                    SingletonMonoBehaviour<WebRequestManager>.Instance.ClearRequests();
                }
                else
                {
                    DeltaWorldLinkHandler.FaildEntryMailSend(errorCode, errorContainer, () =>
                   {
                       Retry(Mode.Link, errorCode);
                   });
                }
            });
        }

        /// <summary>
        /// Hides the popup stack while the full-screen webview is open, and shows it again from the
        /// callback passed to the webview.
        /// </summary>
        public void ShowTermsOfService()
        {
            PopupManager.Instance.HidePopupChild();
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.TermsOfService, () =>
            {
                PopupManager.Instance.ShowPopupChild();
            });
        }

        public void RestrictMailAddress(string text)
        {
            var r = new Regex("[^a-zA-Z0-9-@._+*/=!?#$%&\\{|}'^`~]");
            mailAddressInput.text = r.Replace(text, string.Empty);

            InputTextCheck();
        }

        public bool IsMailAddress(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;

            return Regex.IsMatch(input, @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,4}$",
                                        RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, so "pa ss!1" becomes "pass1", then refreshes the
        /// button state.
        /// </summary>
        public void RestrictPassword(string text)
        {
            var r = new Regex("[^a-zA-Z0-9]");
            passwordInput.text = r.Replace(text, string.Empty);

            InputTextCheck();
        }

        /// <summary>
        /// Same filter as RestrictPassword, applied to the confirmation field.
        /// </summary>
        public void RestrictConfirmation(string text)
        {
            var r = new Regex("[^a-zA-Z0-9]");
            passConfirmationInput.text = r.Replace(text, string.Empty);

            InputTextCheck();
        }

        /// <summary>
        /// Used by Retry to prefill the new form. A field whose reference is missing is skipped.
        /// </summary>
        public void SetAllElement(string lifename, string mailaddress, string lifeoffice, string lifedepartment, string lifeposition)
        {
            if (lifeNameInput != null)
            {
                lifeNameInput.text = lifename;
            }
            if (mailAddressInput != null)
            {
                mailAddressInput.text = mailaddress;
            }
            if (lifeOfficeInput != null)
            {
                lifeOfficeInput.text = lifeoffice;
            }
            if (lifeDepartmentInput != null)
            {
                lifeDepartmentInput.text = lifedepartment;
            }
            if (lifePositionInput != null)
            {
                lifePositionInput.text = lifeposition;
            }
        }
        /// <summary>
        /// Before the base enter animation runs, every hint is shown in red. The Life and address
        /// hints then turn gray if their input already passes, such as a valid address carried over
        /// by Retry.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            if (warningLifeName != null)
            {
                warningLifeName.gameObject.SetActive(true);
                warningLifeName.color = redcolor;
            }
            if (warningAddressEmpty != null)
            {
                warningAddressEmpty.gameObject.SetActive(true);
                warningAddressEmpty.color = redcolor;
            }
            if (warningPasswordOut != null)
            {
                warningPasswordOut.gameObject.SetActive(true);
                warningPasswordOut.color = redcolor;
            }
            if (warningMismatch != null)
            {
                warningMismatch.gameObject.SetActive(true);
                warningMismatch.color = redcolor;
            }
            if (warningLifeOffice != null)
            {
                warningLifeOffice.gameObject.SetActive(true);
                warningLifeOffice.color = redcolor;
            }
            if ((AppConfig.projectId == AppConfig.ProjectId.Life))
            {
                if (string.IsNullOrEmpty(lifeNameInput.text))
                {
                    warningLifeName.color = redcolor;
                }
                else
                {
                    warningLifeName.color = graycolor;
                }
                if (string.IsNullOrEmpty(lifeOfficeInput.text))
                {
                    warningLifeOffice.color = redcolor;
                }
                else
                {
                    warningLifeOffice.color = graycolor;
                }
            }
            if (string.IsNullOrEmpty(mailAddressInput.text) || !IsMailAddress(mailAddressInput.text))
            {
                warningAddressEmpty.color = redcolor;
            }
            else
            {
                warningAddressEmpty.color = graycolor;
            }
            yield return base.EnterAction();
        }
        /// <summary>
        /// 入力確認（必須入力を満たさない時のエラーを確認する）
        /// </summary>
        public void InputTextCheck()
        {
            // 必須入力チェック.
            addressWarning = RequiredInputCheck(mailAddressInput.text, addressWarning);
            passwordWarning = RequiredInputCheck(passwordInput.text, passwordWarning);
            mismatchWarning = RequiredInputCheck(passConfirmationInput.text, mismatchWarning);

            // The entry button is enabled only when every flag is false, meaning the required
            // fields are non-empty. Length, format and matching are left to TryEntry.
            if (addressWarning || passwordWarning || mismatchWarning || lifenameWarning || lifeofficeWarning)
            {
                entryButton.interactable = false;
            }
            else
            {
                entryButton.interactable = true;
            }
            // The Life flags are refreshed after the button state is set, so they take effect at
            // the next check.
            if ((AppConfig.projectId == AppConfig.ProjectId.Life))
            {
                // RequiredInputCheck ignores its flag argument, so the result depends only on the
                // name text.
                lifenameWarning = RequiredInputCheck(lifeNameInput.text, mismatchWarning);
                lifeofficeWarning = RequiredInputCheck(lifeOfficeInput.text, lifeofficeWarning);
            }
        }

        /// <summary>
        /// 必須入力チェック.
        /// </summary>
        private bool RequiredInputCheck(string mandatoryText, bool warningFlag)
        {
            // Returns true for null or empty text and false otherwise. The incoming flag is
            // overwritten and never affects the result.
            if (string.IsNullOrEmpty(mandatoryText))
            {
                warningFlag = true;
            }
            else
            {
                warningFlag = false;
            }

            return warningFlag;
        }

        protected override IEnumerator LeaveAction()
        {
            // Starts the close animation, runs leaveActionCallback right away, then waits until
            // the animation has ended.
            CloseAnimation();

            if (leaveActionCallback != null)
                leaveActionCallback();

            yield return StartCoroutine(CheckAnimationEnd());
        }

        /// <summary>
        /// 戻るボタンのコールバック.
        /// </summary>
        public void Cancel()
        {
            Close();
        }
    }
}
