/*
 * Account sign-up chooser. One button opens the in-app registration popup, several others open
 * external sign-up or account pages in the full-screen webview, and the rest switch to the login
 * popup, show the terms of service or close. Initialize decides whether the login switch button is
 * visible. The Sign in with Apple button only opens an information page through IncompatibleSiwA
 * and logs what the webview reports back.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.WebRequest;
using Delta.Webview;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    public class PopupEntryAccount : Common.PopupBase
    { 
        [SerializeField]
        GameObject moveLoginButton;

        public void Initialize(bool canMoveLogin)
        {
            // SetActive is only called when the visibility actually changes.
            if (moveLoginButton.activeSelf != canMoveLogin)
            {
                moveLoginButton.SetActive(canMoveLogin);
            }
        }


        /// <summary>
        /// DeltaWorld登録ボタンのコールバック.
        /// </summary>
        public void EntryDeltaWorld()
        {
            Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup");
        }


        /// <summary>
        /// Twitter登録ボタンのコールバック.
        /// </summary>
        public void EntryTwitter()
        {
            // External pages open in the full-screen webview, and no result is handled here.
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full("https://twitter.com/home?lang=ja");
        }

        /// <summary>
        /// Facebook登録ボタンのコールバック.
        /// </summary>
        public void EntryFacebook()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full("https://ja-jp.facebook.com/");
        }

        /// <summary>
        /// Google登録ボタンのコールバック.
        /// </summary>
        public void EntryGoogle()
        {
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full("https://myaccount.google.com/");
        }

        /// <summary>
        /// SignInWithApple登録ボタンのコールバック.
        /// </summary>
        public void EntrySignInWithApple()
        {
            // Routes to a webview page rather than to a native sign-in flow.
            IncompatibleSiwA();
        }

        private void CompleteSiwA(UnityEngine.SignInWithApple.UserCredentialState state, UnityEngine.SignInWithApple.UserInfo info)
        {
            // Only logs the credential state and the user id.
            Debug.LogFormat("[CompleteSiwA] state:{0} userId:{1}", state, info.userId);
        }

        private void IncompatibleSiwA()
        {
            // The null argument leaves the second callback empty, and the third logs whatever
            // response the webview returns.
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(
                "https://developer.apple.com/jp/sign-in-with-apple/",
                null,
                (res) =>
                {
                    Debug.LogFormat("[IncompatibleSiwA Response]\n{0}", res);
                });
        }

        /// <summary>
        /// ログインに移るボタンのコールバック.
        /// </summary>
        public void MoveLogin()
        {
            Common.PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup");
        }

        /// <summary>
        /// 利用規約のリンク.
        /// </summary>
        public void ShowTermsOfService()
        {
            // Uses the URL held by WebviewControl itself.
            SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(SingletonMonoBehaviour<WebviewControl>.Instance.TermsOfServiceURL);
        }

        /// <summary>
        /// キャンセルボタンのコールバック.
        /// </summary>
        public void Cancel()
        {
            Close();
        }
    }
}
