/*
 * Shows a terms-of-service consent popup, in two variants. PopupCheckTermsOfService.Initialize
 * starts background downloads of the terms JSON on UserInfoManager, writing into TermsOfUse
 * holders that the manager owns, and stores the agree and disagree callbacks. Its Update then
 * polls those holders each frame and copies the completed download for its project into the text
 * fields. The OK button is unblocked by hiding ok_Disabled, either through the consent check or,
 * when the check object is absent or inactive, by scrolling to the end.
 * PopupCheckTermsOfService_Pike downloads nothing and gates its OK button with a Toggle instead,
 * and both variants route Agree and DisAgree through Close.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Delta.Avatar;
using Delta.Webview;

using UnityEngine.EventSystems;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// Holder for one downloaded terms document, whose two flags act as a small state: idle (both
    /// false), downloading (gettingNowFlag true) and done (getFlag true). A failed download goes
    /// back to idle so a later Initialize can retry.
    /// </summary>
    [System.Serializable]
    public class TermsOfUse
    {
        [Header("取得開始フラグ")]
        public bool gettingNowFlag;
        [Header("取得完了フラグ")]
        public bool getFlag;
        [Header("タイトル")]
        public string title = "";
        [Header("本文")]
        public string body = "";
    }



    /// <summary>
    /// 利用規約選択
    /// </summary>
    public class PopupCheckTermsOfService : PopupBase
    {
        /// <summary>
        /// Latches once Update has copied downloaded terms into the UI; after that Update stops
        /// reading the holders, so later changes to them are not shown.
        /// </summary>
        [Header("APIからの利用規約設定完了フラグ")]
        [SerializeField]
        private bool apiTermsOfUseSetFlag = false;
        [SerializeField]
        private Text title = null;
        [SerializeField]
        private Text mstBody = null;
        [SerializeField]
        private Text body = null;
        [SerializeField]
        private Text policy = null;
        [SerializeField]
        private Text serviceCheck = null;
        [SerializeField]
        private Scrollbar richTextScrollbar = null;
        /// <summary>
        /// Hiding this object is how agreement is enabled: both the scroll check in Update and
        /// SwitchServiceCheck deactivate it to let the OK button be tapped.
        /// </summary>
        [SerializeField]
        private GameObject ok_Disabled = null;

        [SerializeField]
        private GameObject serviceCheckObject = null;
        [SerializeField]
        private Image serviceCheckImage = null;

        private System.Action agreeAction = null;
        private System.Action disagreeAction = null;

        /// <summary>
        /// Project passed to Initialize. It chooses which holder Update reads, which Pike labels
        /// are set and which policy page opens; the downloads in Initialize are chosen by the
        /// static AppConfig.projectId, not by this field.
        /// </summary>
        AppConfig.ProjectId projectId_;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// Per-project, per-language JSON endpoints. Initialize takes the Japanese one when the app
        /// language code equals the code for Japanese, and the English one for any other language.
        /// </summary>
        string xrCloudTermsOfUseJapanURL = "https://terms.example/cloud/txt/terms-of-serviceview-jpn.json";
        string xrCloudTermsOfUseEngURL = "https://terms.example/cloud/txt/terms-of-serviceview-eng.json";
        string lifeTermsOfUseJapanURL = "https://terms.example/life/txt/terms-of-serviceview-jpn.json";
        string lifeTermsOfUseEngURL = "https://terms.example/life/txt/terms-of-serviceview-eng.json";
        string pikeTermsOfUseJapanURL = "https://terms.example/cloud/txt/terms-of-serviceview-jpn.json";
        string pikeTermsOfUseEngURL = "https://terms.example/cloud/txt/terms-of-serviceview-eng.json";

        /// <summary>
        /// GET Requestの要求処理
        /// </summary>
        IEnumerator GetTermsOfUseRequest(string uri, TermsOfUse setbox)
        {
            // The holder is marked busy before the request is sent, so a second Initialize during
            // the download sees gettingNowFlag and does not start a duplicate coroutine.
            setbox.gettingNowFlag = true;
            using (UnityWebRequest request = UnityWebRequest.Get(uri))
            {
                // Request and wait for the desired page.
                yield return request.SendWebRequest();

                // On a network or HTTP error both flags are cleared, leaving the holder idle so
                // the next Initialize starts a fresh download; title and body keep whatever they
                // held before.
                if (request.isNetworkError || request.isHttpError)
                {
                    setbox.getFlag = false;
                    setbox.gettingNowFlag = false;
                    Debug.Log("GET Request Failure");
                    Debug.Log(request.error);
                }
                else
                {
                    // Only title and body are copied from the parsed response, and the holder's
                    // flags are set here afterwards, so any flag fields in the JSON have no
                    // effect. Text is in place before getFlag is raised.
                    TermsOfUse response = JsonUtility.FromJson<TermsOfUse>(request.downloadHandler.text);
                    setbox.title = response.title;
                    setbox.body = response.body;
                    setbox.getFlag = true;
                    setbox.gettingNowFlag = false;
                }
            }
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize(AppConfig.ProjectId projectId, System.Action agree, System.Action disagree)
        {
            // If the language singleton or its code table is missing, both strings fall back to
            // empty and compare equal, so the Japanese URLs are chosen.
            string code = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance?.Language ?? "";
            string code_jpn = Singleton<Delta.Core.Language.ApplicationLanguage>.Instance?.Code?.GetCode(SystemLanguage.Japanese) ?? "";


            // The downloads run on UserInfoManager, which keeps the terms, so closing this popup
            // before they finish does not stop them and leave gettingNowFlag set.
            //まだ取っていなかったら或は連続で同じ処理が行われないように規約取得処理中の時に
            if ((!UserInfoManager.Instance.getXrCloudTermsOfUse.gettingNowFlag) &&
                (!UserInfoManager.Instance.getXrCloudTermsOfUse.getFlag))
            {
                // The XR Cloud terms are fetched for every project, and only while the holder is
                // idle. Once getFlag is set they are never fetched again here, even if the app
                // language changes later.
                if (code == code_jpn)
                {
                    UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(xrCloudTermsOfUseJapanURL, UserInfoManager.Instance.getXrCloudTermsOfUse));
                }
                else
                {
                    UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(xrCloudTermsOfUseEngURL, UserInfoManager.Instance.getXrCloudTermsOfUse));
                }
            }

            //ライフでログインしている場合はそちらの規約も取得する
            if (AppConfig.projectId == AppConfig.ProjectId.Life)
            {
                // Life terms are fetched only when the static AppConfig.projectId is Life, with
                // the same idle check as above.
                if ((!UserInfoManager.Instance.getLifeTermsOfUse.gettingNowFlag) &&
                    (!UserInfoManager.Instance.getLifeTermsOfUse.getFlag))
                {
                    if (code == code_jpn)
                    {
                        UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(lifeTermsOfUseJapanURL, UserInfoManager.Instance.getLifeTermsOfUse));
                    }
                    else
                    {
                        UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(lifeTermsOfUseEngURL, UserInfoManager.Instance.getLifeTermsOfUse));
                    }
                }
            }

            //Pikeでログインしている場合はそちらの規約も取得する
            if (AppConfig.projectId == AppConfig.ProjectId.Pike)
            {
                // Pike terms follow the same rule, gated on the static project being Pike.
                if ((!UserInfoManager.Instance.getPikeTermsOfUse.gettingNowFlag) &&
                    (!UserInfoManager.Instance.getPikeTermsOfUse.getFlag))
                {
                    if (code == code_jpn)
                    {
                        UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(pikeTermsOfUseJapanURL, UserInfoManager.Instance.getPikeTermsOfUse));
                    }
                    else
                    {
                        UserInfoManager.Instance.StartCoroutine(GetTermsOfUseRequest(pikeTermsOfUseEngURL, UserInfoManager.Instance.getPikeTermsOfUse));
                    }
                }
            }




            // Update reads projectId_ every frame, so before Initialize runs it holds the enum's
            // default value.
            projectId_ = projectId;
            agreeAction = agree;
            disagreeAction = disagree;

            //Localize
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP)));

            // The Pike labels are written after the shared SetUITexts pass, so they replace what
            // that pass put there; unassigned fields are skipped.
            if (projectId_ == AppConfig.ProjectId.Pike)
            {
                if (title != null)
                {
                    title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_1");
                }
                if (body != null)
                {
                    body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_2");
                }
                if (policy != null)
                {
                    policy.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_3");
                }
                if (serviceCheck != null)
                {
                    serviceCheck.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_4");
                }
            }


            // Showing the check object and clearing its tick image starts the popup in the
            // not-yet-agreed state. While that object is active, the scroll unlock in Update is
            // bypassed, and SwitchServiceCheck is the only path in this class that hides
            // ok_Disabled.
            if (serviceCheckObject != null)
            {
                serviceCheckObject.SetActive(true);
            }

            if (serviceCheckImage != null)
            {
                serviceCheckImage.enabled = false;
            }
        }

        /// <summary>
        /// Each frame until the latch is set, reads the holder matching projectId_ (Pike, Life,
        /// otherwise XR Cloud) and copies its text in once that holder's getFlag is true.
        /// </summary>
        private void Update()
        {
            if (apiTermsOfUseSetFlag == false)
            {
                switch (projectId_)
                {
                    case AppConfig.ProjectId.Pike:
                        //Pikeでログインしている場合はそちらの規約を設定する
                        if (UserInfoManager.Instance.getPikeTermsOfUse.getFlag)
                        {
					        title.text = UserInfoManager.Instance.getPikeTermsOfUse.title;
					        // Each yen sign followed by n in the body becomes a real line break
					        // before display.
					        mstBody.text = UserInfoManager.Instance.getPikeTermsOfUse.body.Replace("¥n", "\n");
                            //タグを表示する為にカラーを書き換える
                            mstBody.color = new Color(mstBody.color.r, mstBody.color.g, mstBody.color.b, 1f);
                            //設定完了フラグを立てる
                            apiTermsOfUseSetFlag = true;
				        } 
                        break;
                    case AppConfig.ProjectId.Life:
                        //ライフでログインしている場合はそちらの規約を設定する
                        if (UserInfoManager.Instance.getLifeTermsOfUse.getFlag)
                        {
					        title.text = UserInfoManager.Instance.getLifeTermsOfUse.title;
					        mstBody.text = UserInfoManager.Instance.getLifeTermsOfUse.body.Replace("¥n", "\n");
                            //タグを表示する為にカラーを書き換える
                            mstBody.color = new Color(mstBody.color.r, mstBody.color.g, mstBody.color.b, 1f);
                            //設定完了フラグを立てる
                            apiTermsOfUseSetFlag = true;
				        } 
                        break;
                    default:
                        //取得が済んでいたら画面に反映させる
                        if (UserInfoManager.Instance.getXrCloudTermsOfUse.getFlag)
                        {
					        title.text = UserInfoManager.Instance.getXrCloudTermsOfUse.title;
					        mstBody.text = UserInfoManager.Instance.getXrCloudTermsOfUse.body.Replace("¥n", "\n");
                            //タグを表示する為にカラーを書き換える
                            mstBody.color = new Color(mstBody.color.r, mstBody.color.g, mstBody.color.b, 1f);
                            //設定完了フラグを立てる
                            apiTermsOfUseSetFlag = true;
				        }
                        break;
                }
            }

            // The scroll unlock applies only when there is no visible check object. A scrollbar
            // value of 0 or less counts as the end of the text, and the activeInHierarchy test
            // makes this run once: after ok_Disabled is hidden, this path never shows it again.
            if (serviceCheckObject == null ||
                serviceCheckObject.activeSelf == false)
            {
                //スクロールバーが下まで到達した時にハイボタンをタップできるようにする
                if (richTextScrollbar != null && ok_Disabled != null && ok_Disabled.activeInHierarchy && richTextScrollbar.value <= 0)
                {
                    ok_Disabled.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 利用規約をブラウザで表示（ボタンEvent）
        /// </summary>
        public void UserPolicy()
        {
            // The whole popup layer is hidden while the full-screen webview is up, and the
            // callback passed to WebviewIndicate_Full reactivates it. Pike opens a fixed help
            // page; other projects use ProductURL's terms address.
            PopupManager.Instance.gameObject.SetActive(false);

            //Pikeの場合は別のURL
            if (projectId_ == AppConfig.ProjectId.Pike)
            {
                string url = "https://help.example/hc/ja/articles/900005086343";
                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url, () =>
                {
                    PopupManager.Instance.gameObject.SetActive(true);
                });
            }
            else
            {
                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.TermsOfService, () =>
                {
                    PopupManager.Instance.gameObject.SetActive(true); //ポップアップ表示
                });
            }
        }


        /// <summary>
        /// The stored action is passed to Close as its callback rather than invoked here; a null
        /// action means closing does nothing more.
        /// </summary>
        public void Agree(){
            Close (()=>{
                if(agreeAction != null){
                    agreeAction.Invoke();
                }
            });
        }

        /// <summary>
        /// Same pattern as Agree, using the disagree action.
        /// </summary>
        public void DisAgree()
        {
            Close(() => {
                if (disagreeAction != null)
                {
                    disagreeAction.Invoke();
                }
            });
        }


        /// <summary>
        /// Flips the tick image and keeps ok_Disabled opposite to it. Starting from Initialize with
        /// the image off, the first call ticks and unblocks OK, and the second call blocks it
        /// again. Nothing happens if the image is not assigned.
        /// </summary>
        public void SwitchServiceCheck()
        {
            if (serviceCheckImage != null)
            {
                serviceCheckImage.enabled = !serviceCheckImage.enabled;

                //利用規約を読んでいない時はボタンを押せないようにする
                if (ok_Disabled != null)
                {
                    ok_Disabled.SetActive(!serviceCheckImage.enabled);
                }
            }
        }
    }


    /// <summary>
    /// Pike用利用規約選択
    /// </summary>
    public class PopupCheckTermsOfService_Pike : PopupBase
    {
        AppConfig.ProjectId projectId_;
        [SerializeField]
        private Text title = null;
        [SerializeField]
        private Text body = null;
        [SerializeField]
        private Text policy = null;
        [SerializeField]
        private Toggle toggle = null;
        [SerializeField]
        private Button okButton = null;

        private System.Action agreeAction = null;
        private System.Action disagreeAction = null;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP_PIKE))]
        private Text[] localizeTexts;

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Initialize(AppConfig.ProjectId projectId, System.Action agree, System.Action disagree)
        {
            // OK starts non-interactable whatever the toggle's current state, and then mirrors
            // isOn only when the toggle changes. Each Initialize call adds another listener, and
            // the extra listeners all write the same value.
            okButton.interactable = false;

            toggle.onValueChanged.AddListener((bool isOn) => {
                okButton.interactable = isOn;
                Debug.Log(okButton.enabled);
            });

            projectId_ = projectId;
            agreeAction = agree;
            disagreeAction = disagree;

            //Localize
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_USERPOLICYPOPUP_PIKE)));

            // Same Pike label override as the main popup, without the check text; for other
            // projects the labels keep the shared localization.
            if (projectId_ == AppConfig.ProjectId.Pike)
            {
                if (title != null)
                {
                    title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_1");
                }
                if (body != null)
                {
                    body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_2");
                }
                if (policy != null)
                {
                    policy.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_popupchecktermsofservice_1_3");
                }
            }
        }

        /// <summary>
        /// 利用規約をブラウザで表示（ボタンEvent）
        /// </summary>
        public void UserPolicy()
        {
            // Same webview flow as PopupCheckTermsOfService.UserPolicy: hide the popup layer, then
            // restore it from the webview callback.
            PopupManager.Instance.gameObject.SetActive(false);

            //Pikeの場合は別のURL
            if (projectId_ == AppConfig.ProjectId.Pike)
            {
                string url = "https://help.example/hc/ja/articles/900005086343";
                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(url, () =>
                {
                    PopupManager.Instance.gameObject.SetActive(true);
                });
            }
            else
            {
                SingletonMonoBehaviour<WebviewControl>.Instance.WebviewIndicate_Full(Singleton<ProductURL>.Instance.TermsOfService, () =>
                {
                    PopupManager.Instance.gameObject.SetActive(true); //ポップアップ表示
                });
            }
        }


        /// <summary>
        /// Hands the agree action to Close as its callback; a null action is skipped.
        /// </summary>
        public void Agree()
        {
            Close(() => {
                if (agreeAction != null)
                {
                    agreeAction.Invoke();
                }
            });
        }

        /// <summary>
        /// Hands the disagree action to Close in the same way.
        /// </summary>
        public void DisAgree()
        {
            Close(() => {
                if (disagreeAction != null)
                {
                    disagreeAction.Invoke();
                }
            });
        }
    }
}
