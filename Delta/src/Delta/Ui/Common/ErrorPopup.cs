/*
 * Builds the error popup. Create picks the 3D or flat prefab from the device settings, opens it
 * through PopupManager, fills the header and body, and gives it a lone Continue button. It then
 * adds the lock key to MoveController's stackers. The CreateTypeAPI and CreateTypeLocaliz variants
 * build on Create by calling SetTexts again, passing null for any field to keep, to add a
 * supplementary line, an error-code suffix and a link. Each instance joins a static list when
 * enabled and leaves it when destroyed, and IsShowErrorPopup reads that list. The *ButtonSetting
 * methods return the popup so a call can be chained after Create.
 */
using System.Collections.Generic;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Ui.Login;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// エラーポップアップ
    /// Opened through the Create* methods, which lock movement under the "ErrorPopupCreate" key
    /// (UiColliderErrorPopup releases it when a button is pressed); the *ButtonSetting methods
    /// choose what its two buttons do. The Create* methods return null when the popup prefab
    /// cannot be opened.
    /// </summary>
    public class ErrorPopup : PopupBase
    {
        /// <summary>移動ロックのキー</summary>
        private const string LockKey = "ErrorPopupCreate";

        [SerializeField]
        private Text headerText = null;

        [SerializeField]
        private Text bodyText = null;

        /// <summary>本文の下の補足</summary>
        [SerializeField]
        private Text subText = null;

        /// <summary>URL を開くボタン(URL が無いときは隠す)</summary>
        [SerializeField]
        private UiColliderCallbacker linkButton = null;

        /// <summary>1つ目のボタン</summary>
        [SerializeField]
        private UiColliderErrorPopup button1 = null;

        /// <summary>2つ目のボタン</summary>
        [SerializeField]
        private UiColliderErrorPopup button2 = null;

        /// <summary>表示中のエラーポップアップ</summary>
        private static readonly List<ErrorPopup> showing = new List<ErrorPopup>();

        /// <summary>
        /// 見出しと本文のエラーポップアップを開く。ボタンは「続ける」(閉じるだけ)になる
        /// </summary>
        public static ErrorPopup Create(string header, string body)
        {
            // The 3D prefab is used for devices ordered before Desktop in the enum, or for any
            // device with ui3D switched on. The same flag decides whether the bridge-gimmick
            // stacker is locked too.
            bool is3D = DeviceTypeManager.Instance.device < DeviceTypeManager.Device.Desktop || DeviceTypeManager.Instance.ui3D;
            // The as cast treats a prefab whose popup is not an ErrorPopup the same as a null
            // result.
            var popup = PopupManager.Instance.OpenPopup(is3D ? UIPrefabPath.ErrorPopup3d : UIPrefabPath.ErrorPopup, false, false) as ErrorPopup;
            if (popup == null)
            {
                return null;
            }

            popup.SetTexts(header, body, null, null, null);
            // Both buttons are reset to Continue alone with no action, so a popup from any Create*
            // path has a usable button before the caller picks another setting.
            popup.ContinueButtonSetting(null);

            // Locking happens only after the null check, so a failed open leaves movement
            // untouched.
            SingletonMonoBehaviour<MoveController>.Instance.EnableControlStacker.Add(LockKey);
            if (is3D)
            {
                SingletonMonoBehaviour<MoveController>.Instance.EnableBridgeGimmickStacker.Add(LockKey);
            }
            return popup;
        }

        /// <summary>
        /// API のエラー。エラーコードが 0 以外なら補足に出す
        /// </summary>
        public static ErrorPopup CreateTypeAPI(string errMsg, int errCode)
        {
            var popup = Create(ErrorTitle(), errMsg);
            // The null-conditional skips this step when Create failed. Passing null for everything
            // else keeps the header and body, and the null url keeps the link hidden.
            popup?.SetTexts(null, null, CodeText(errCode), null, null);
            return popup;
        }

        /// <summary>
        /// API のエラー。補足とリンク(linkText のボタンで url を開く)付き
        /// </summary>
        public static ErrorPopup CreateTypeAPI(string mainText, string subText, string linkText, string url, int errCode)
        {
            var popup = Create(ErrorTitle(), mainText);
            string code = CodeText(errCode);
            // With errCode 404 and subText "Try again", the supplementary line is "Try again", a
            // line break, then "(ErrorCode : 404)". With errCode 0 it is subText alone.
            popup?.SetTexts(null, null, string.IsNullOrEmpty(code) ? subText : subText + "\n" + code, linkText, url);
            return popup;
        }

        /// <summary>
        /// システムテキストのラベルの本文のエラー
        /// </summary>
        public static ErrorPopup CreateTypeLocaliz(string label, string header)
        {
            return Create(header, ApplicationLanguage.Instance.Localiz.GetSystemText(label));
        }

        /// <summary>
        /// システムテキストのラベルの本文と補足、リンク付きのエラー
        /// </summary>
        public static ErrorPopup CreateTypeLocaliz(string label, string subLabel, string linkText, string url, string header)
        {
            var localiz = ApplicationLanguage.Instance.Localiz;
            var popup = Create(header, localiz.GetSystemText(label));
            popup?.SetTexts(null, null, localiz.GetSystemText(subLabel), linkText, url);
            return popup;
        }

        /// <summary>
        /// エラーポップアップを表示中か
        /// </summary>
        public static bool IsShowErrorPopup()
        {
            // Destroyed popups compare equal to null under Unity's overloaded ==, so this drops
            // any listed entry that Unity has already destroyed.
            showing.RemoveAll(p => p == null);
            return showing.Count > 0;
        }

        /// <summary>
        /// 表示中の記録を消す(起動時)
        /// </summary>
        public static void Clear()
        {
            // Unlike the pruning in IsShowErrorPopup, this also forgets popups that are still
            // alive.
            showing.Clear();
        }

        private static string ErrorTitle()
        {
            return ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_error_common_title");
        }

        private static string CodeText(int errCode)
        {
            // A code of 0 means "no code" and yields null, which SetTexts treats as "leave the
            // supplementary text unchanged".
            return errCode != 0 ? string.Format("(ErrorCode : {0})", errCode) : null;
        }

        private void OnEnable()
        {
            // OnEnable runs again whenever the popup is reactivated; the Contains check keeps it
            // listed only once. A deactivated popup stays listed, because only OnDestroy removes
            // it.
            if (!showing.Contains(this))
            {
                showing.Add(this);
            }
        }

        private void OnDestroy()
        {
            showing.Remove(this);
        }

        /// <summary>
        /// null の項目は変えない
        /// </summary>
        private void SetTexts(string header, string body, string sub, string linkText, string url)
        {
            // A null argument leaves its field as it is, but an empty string clears it.
            if (header != null && headerText) headerText.text = header;
            if (body != null && bodyText) bodyText.text = body;
            if (sub != null && subText) subText.text = sub;
            // The link is reapplied on every call, unlike the texts. A null or empty url hides the
            // button, so any later SetTexts call must pass the url again to keep the link shown.
            if (linkButton)
            {
                linkButton.gameObject.SetActive(!string.IsNullOrEmpty(url));
                if (!string.IsNullOrEmpty(url))
                {
                    linkButton.SetText = linkText;
                    linkButton.ClearCallback();
                    linkButton.Callback = () => Application.OpenURL(url);
                }
            }
        }

        private void SetButtons(UiColliderErrorPopup.State state1, UiColliderBase.BtnActionDelegate action1, UiColliderErrorPopup.State state2, UiColliderBase.BtnActionDelegate action2)
        {
            if (button1) button1.SetButtonState(state1, action1);
            if (button2) button2.SetButtonState(state2, action2);
        }

        /// <summary>
        /// 「続ける」と「タイトルへ戻る」
        /// </summary>
        public ErrorPopup ContinueButtonSetting(UiColliderBase.BtnActionDelegate onContinue, UiColliderBase.BtnActionDelegate onBackToTitle = null)
        {
            // Without onBackToTitle, the second button is set to State.None instead of
            // BackToTitle.
            SetButtons(UiColliderErrorPopup.State.Continue, onContinue,
                onBackToTitle != null ? UiColliderErrorPopup.State.BackToTitle : UiColliderErrorPopup.State.None, onBackToTitle);
            return this;
        }

        /// <summary>
        /// 「タイトルへ戻る」だけ
        /// </summary>
        public ErrorPopup BackToTitleButtonSetting(UiColliderBase.BtnActionDelegate onBackToTitle = null)
        {
            SetButtons(UiColliderErrorPopup.State.BackToTitle, onBackToTitle, UiColliderErrorPopup.State.None, null);
            return this;
        }

        /// <summary>
        /// 「チケット選択画面へ戻る」だけ
        /// </summary>
        public ErrorPopup BackToTicketMenuSetting(UiColliderBase.BtnActionDelegate onBackToTicketMenu = null)
        {
            SetButtons(UiColliderErrorPopup.State.BackToTicketMenu, onBackToTicketMenu, UiColliderErrorPopup.State.None, null);
            return this;
        }

        /// <summary>
        /// 「キャンセル」と「リトライ」
        /// </summary>
        public ErrorPopup CancelOrRetryButtonSetting(UiColliderBase.BtnActionDelegate onCancel, UiColliderBase.BtnActionDelegate onRetry)
        {
            SetButtons(UiColliderErrorPopup.State.Cancel, onCancel, UiColliderErrorPopup.State.Retry, onRetry);
            return this;
        }

        /// <summary>
        /// 「アプリケーション終了」だけ
        /// </summary>
        public ErrorPopup EndAppButtonSetting(UiColliderBase.BtnActionDelegate onEndApp)
        {
            SetButtons(UiColliderErrorPopup.State.EndApp, onEndApp, UiColliderErrorPopup.State.None, null);
            return this;
        }
    }
}
