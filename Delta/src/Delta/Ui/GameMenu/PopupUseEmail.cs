/*
 * Shows an email-use consent popup whose title, body and detail-button texts are downloaded as
 * JSON from one of two fixed addresses chosen by the app language. Start sets the localized OK and
 * cancel labels, clears the other texts and starts GetText, which fills email_text and the labels
 * on success and only logs on failure. OnDetail shows the second body text in a detail popup. OnOK
 * records consent and opens an account entry or login popup, and OnCancel closes.
 */
using Delta.Ui.Common;

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// JsonUtility fills public fields by name, so these must match the downloaded keys; body2
    /// appears only in the detail popup.
    /// </summary>
    public class EMAIL_TEXT
    {
        public string title;
        public string body1;
        public string body2;
        public string button;
    }
    public class PopupUseEmail : PopupBase
    {
      
        /// <summary>
        /// Chooses in OnOK between the account-creation popups and the login popup.
        /// </summary>
        public bool signin = false;
        public const string MAIL_POLICY_J = "https://content.example/txt/mail-policy-jpn.json";
        /// <summary>
        /// Used for every language except Japanese.
        /// </summary>
        public const string MAIL_POLICY_E = "https://content.example/txt/mail-policy-eng.json";
        public UnityEngine.UI.Text title;
        public UnityEngine.UI.Text body;
        public UnityEngine.UI.Text button_detail;
        public UnityEngine.UI.Text button_no;
        public UnityEngine.UI.Text button_ok;
        private EMAIL_TEXT email_text;

        // Use this for initialization
        public void Start()
        {
            button_ok.text = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_userpolicypopup_bg_frame_btn_buttonok_text");
            button_no.text = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_userpolicypopup_bg_frame_btn_buttoncancel_text");

            title.text = "";
            body.text = "";
            button_detail.text = "";

            var language = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance?.Language;

            var nihongo = Core.Utility.Singleton<Core.Language.ApplicationLanguage>.Instance?.Code?.GetCode(SystemLanguage.Japanese);

            var url = MAIL_POLICY_E;
            // A match with the Japanese code selects the Japanese address; any other language
            // keeps the English one.
            if(language == nihongo)
            {
                url = MAIL_POLICY_J;
            }
            this.StartCoroutine(this.GetText(url));
        }

        private IEnumerator GetText(string url)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            //ここで通信を待機しています
            yield return request.SendWebRequest();

            //Httpのエラーかどうか調べています
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.Log("GET Request Failure:" + url);
            }
            else
            {
                try
                {
                    // A parse exception is caught below before email_text is assigned, leaving it
                    // null and the labels empty, so OnDetail stays inert.
                    this.email_text = JsonUtility.FromJson<EMAIL_TEXT>(request.downloadHandler.text);

                    this.title.text = email_text.title;
                    this.body.text = email_text.body1;
                    this.button_detail.text = email_text.button;
                }
                catch (System.Exception)
                {
                    Debug.Log("GET Responce Failure:" + request.downloadHandler.text);
                }
            }
        }

        public void OnDetail()
        {
            // email_text is null until the fetch succeeds, so pressing this button earlier does nothing.
            if (this.email_text == null)
            {
                return;
            }
            // Opens the detail popup by prefab path and fills its texts directly.
            PopupDetailEmail popup = (PopupDetailEmail)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/EmailDetailPopup", true, false);
            popup.title.text = this.email_text.title;
            popup.body.text = this.email_text.body2;
        }

        public void OnOK()
        {
            // Records consent under "UseEmailKey" before moving on; this popup itself is not
            // closed here.
            SaveData.SaveDataManager.SetInt_Environment("UseEmailKey", 1);

            if (this.signin)
            {
                // The Ticket flow uses the newer entry popup; every other flow type uses the
                // standard one.
                if (Core.Utility.AppConfig.flowType == Core.Utility.AppConfig.FlowType.Ticket)
                {
                    PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NewAccountEntryPopup", false, false);
                }
                else
                {
                    PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountEntryPopup", false, false);
                }
            }
            else
            {
                // The returned popup is cast but not otherwise used.
                PopupLoginAccount popup = (PopupLoginAccount)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/AccountLoginPopup", false, false);
            }
        }
        public void OnCancel()
        {
            // Closes without a callback.
            this.Close(null);
        }
    }
}
