/*
 * Wires one button of the photo-save popup to the action chosen by its serialized state: cancel,
 * share to VRoid, tweet, or save to storage. Every action needs the topmost popup to be a
 * PopupPhotoSave; otherwise a press does nothing. Tweeting runs through a Twitter OAuth flow: a
 * request token and a webview login on the first press, then an access-token exchange on a later
 * press, and finally TweetMake. TweetMake posts the file at PhotoSave's saveDir plus FileName, so
 * it relies on PhotoSave having already written that file.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Utility;
using TwitterKit.Unity.Settings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class UiColliderPhotoSavePopup : UiColliderButton
    {
        private const string FILENAME = "screenShot.png";

        public enum State
        {
            None = 0,

            Cancel,
            ShareVRoid,
            ShareTwitter,
            Save
        }

        /// <summary>
        /// Chooses which branch of BtAction this button runs; None matches no case, so the press
        /// does nothing.
        /// </summary>
        [SerializeField] private State buttonState;

        /// <summary>
        /// The tweet text is built in TweetMake as message, a blank line, the hash tag, a newline
        /// and the link.
        /// </summary>
        [SerializeField] private string tweetMessage;

        [SerializeField] private string hashTag;

        [SerializeField] private string link;

        /// <summary>
        /// Set while a tweet is in flight so further presses cannot post again; both tweet
        /// callbacks clear it.
        /// </summary>
        private bool isTwitterPost;

        /// <summary>
        /// Adds BtAction to the attached Button's click event when one exists; it returns false,
        /// without adding anything, if base initialization fails.
        /// </summary>
        public override bool Initialize()
        {
            if (!base.Initialize()) return false;

            var bt = GetComponent<Button>();
            if (bt != null)
            {
                bt.onClick.AddListener(BtAction);
            }

            return true;
        }

        /// <summary>
        /// Collider-driven press: runs the base press handling first, then the same BtAction used
        /// by the UI click.
        /// </summary>
        public override void ButtonAction_play(Transform t = null)
        {
            base.ButtonAction_play(t);

            BtAction();
        }

        private void BtAction()
        {
            // Only acts when the popup PopupManager returns is a PhotoSavePopup; any other popup,
            // or none, ends the press here.
            var popup = PopupManager.Instance.GetPopup() as PopupPhotoSave;
            if (popup == null)
            {
                return;
            }

            Texture2D photo = popup.PhotoImage;

            switch (buttonState)
            {
                case State.Cancel:
                    popup.Close();
                    break;

                case State.ShareVRoid:
                {
                    //移動禁止
                    SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControl = false;

                    // The VRoid share popup receives the camera preview texture, not
                    // popup.PhotoImage; the share popup's own buttons turn movement back on.
                    var vroidShare = PopupManager.Instance.OpenPopup(
                        "Prefab/Menu/PopUp/PhotoShareVRoid_Popup", true) as PopupPhotoShareVRoid;
                    vroidShare.SetImage(SingletonMonoBehaviour<CaldatraCameraUIManager>.Instance.PhotoPreview
                        .GetPreviewTexture());

                    break;
                }

                case State.ShareTwitter:
                {
                    // All three stored values must be non-empty to take this path; if any one is
                    // empty, the OAuth flow below runs instead.
                    if (!string.IsNullOrEmpty(TwitterSettings.AccessToken) &&
                        !string.IsNullOrEmpty(TwitterSettings.AccessTokenSecret) &&
                        !string.IsNullOrEmpty(TwitterSettings.PinCode))
                    {
                        //設定登録済み
                        TwitterSettings.AccessToken = Twity.Oauth.accessToken;
                        TwitterSettings.AccessTokenSecret = Twity.Oauth.accessTokenSecret;
                        TwitterSettings.PinCode = Twity.Oauth.oauth_verifier;
                        TweetMake();
                        break;
                    }

                    //設定未登録
                    if (string.IsNullOrEmpty(Twity.Oauth.requestToken))
                    {
                        //認証などしていない場合リクエストトークンを発行して認証要求ページを表示する
                        TwitterManager.Init();
                        // The request token comes back asynchronously; on failure the callback
                        // does nothing and the button can simply be pressed again.
                        StartCoroutine(Twity.Client.GenerateRequestToken((result) =>
                        {
                            if (result)
                            {
                                //認証要求時に閉じてしまう
                                PopupManager.Instance.HidePopupChild();

                                SingletonMonoBehaviour<Webview.WebviewControl>.Instance.WebviewIndicate_Full(
                                    Twity.Oauth.authorizeURL,
                                    () =>
                                    {
                                        // The result popup is skipped when the webview is closed
                                        // on the title scene.
                                        if (SingletonMonoBehaviour<SceneManager>.Instance.CurrentScene !=
                                            SceneManager.SceneName.Normerel_Title)
                                        {
                                            var popupOk =
                                                PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as
                                                    PopupCommonOk;

                                            //認証コードが空じゃないか
                                            if (SingletonMonoBehaviour<Webview.WebviewControl>.Instance
                                                .twitterAuthenticationComplete)
                                            {
                                                popupOk.Initialize("Twitterの認証完了",
                                                    "Twitterに投稿する場合は、再度Twitterに投稿ボタンを押してください。");
                                            }
                                            else
                                            {
                                                popupOk.Initialize("Twitterの認証失敗", "再度Twitterに投稿ボタンより認証を行ってください。");
                                                // Clearing the request token sends the next press
                                                // back through request-token generation rather than
                                                // the access-token exchange.
                                                Twity.Oauth.requestToken = null;
                                            }

                                            // Restores the child popups hidden before the webview
                                            // opened.
                                            PopupManager.Instance.ShowPopupChild();
                                        }
                                    });
                            }
                        }));
                    }
                    else
                    {
                        //認証終わってる
                        StartCoroutine(Twity.Client.GenerateAccessToken(Twity.Oauth.oauth_verifier, result =>
                        {
                            // If the exchange fails, nothing is stored and no tweet is sent.
                            if (result)
                            {
                                //認証完了
                                TwitterSettings.AccessToken = Twity.Oauth.accessToken;
                                TwitterSettings.AccessTokenSecret = Twity.Oauth.accessTokenSecret;
                                TwitterSettings.PinCode = Twity.Oauth.oauth_verifier;
                                TweetMake();
                            }
                        }));
                    }

                    break;
                }

                case State.Save:
                    // The result popup shows two localized texts only when the save succeeded;
                    // on a failure PhotoSave shows its own error popup.
                    SingletonMonoBehaviour<PhotoSave>.Instance.Save(photo, (isSucceeded, saveDir, fileName) =>
                    {
                        if (!isSucceeded)
                        {
                            return;
                        }

                        var popupOk = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as
                            PopupCommonOk;

                        popupOk.Initialize(
                            Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText(
                                "text_ui_custom_uicolliderphotosavepopup_1_1"),
                            Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText(
                                "text_ui_custom_uicolliderphotosavepopup_1_2"));
                    });
                    break;
            }
        }

        //Twitter投稿処理
        public void TweetMake()
        {
            // Ignores calls while a tweet is still pending, so a second press or auth callback
            // cannot post twice.
            if (isTwitterPost)
            {
                return;
            }

            isTwitterPost = true;

            var del = new TwitterManager.DelFuncs(CallbackTweetSuccsess, CallbackTweetFailed);
            string savepath = SingletonMonoBehaviour<PhotoSave>.Instance.saveDir +
                              SingletonMonoBehaviour<PhotoSave>.Instance.FileName;
            // Example: message "Hi", tag "#X" and link "L" give "Hi\n\n#X\nL" as the text, with
            // the saved file attached by its path.
            TwitterManager.TweetSet(del, tweetMessage + "\n\n" + hashTag + "\n" + link, savepath);
        }

        /// <summary>
        /// Success clears the in-flight flag, shows a localized confirmation and makes the button
        /// non-interactable, so one popup instance tweets at most once.
        /// </summary>
        private void CallbackTweetSuccsess()
        {
            isTwitterPost = false;
            Debug.Log("ツイート成功！");

            var popup = PopupManager.Instance.OpenPopup("Prefab/Menu/_Main/PopupCommon_ok", true) as PopupCommonOk;

            popup.Initialize(
                Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText(
                    "text_ui_custom_uicolliderphotosavepopup_2_1"),
                Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText(
                    "text_ui_custom_uicolliderphotosavepopup_2_2"));

            var bt = GetComponent<Button>();
            if (bt != null)
            {
                bt.interactable = false;
            }
        }

        /// <summary>
        /// Failure only clears the flag and logs the error, so the user can press again.
        /// </summary>
        private void CallbackTweetFailed(string errMsg)
        {
            isTwitterPost = false;
            Debug.Log("ツイート失敗… :" + errMsg);
        }
    }
}
