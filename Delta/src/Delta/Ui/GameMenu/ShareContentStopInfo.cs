/*
 * Shows a timed notice that content sharing has stopped, with a title chosen by content type, and
 * hides it by itself. Open fills the texts, plays the In state and starts a two-second timer
 * coroutine that ends in Close.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using System.Collections;
using System.Collections.Generic;
using Delta.Ui.GameMenu.ShareContent;

namespace Delta.Ui.GameMenu
{
    public class ShareContentStopInfo : MenuBase
    {
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_SHARESTOPINFO))]
        private Text[] localizeTexts = default;

        [SerializeField] private Text title;
        [SerializeField] private Text body;
        [SerializeField] private Animator animator;

        public override void Initialize(string option = null)
        {
            // ローカライズ処理
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_SHARESTOPINFO)));

            animator.Play("Idle");
        }

        public void Open(ShareContentManager.ContentType contentType)
        {
            // Pdf and ShareCamera get different titles but the same body text; any other content
            // type keeps whatever texts were shown last.
            switch (contentType) 
            {
                case ShareContentManager.ContentType.Pdf:
                    title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_1");
                    body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_2");
                    break;
                case ShareContentManager.ContentType.ShareCamera:
                    title.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_3");
                    body.text = Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_sharecontentstopinfo1_2");
                    break;
            }

            animator.Play("In");
            // Each Open starts its own timer, so opening again within two seconds leaves the
            // earlier timer to close the panel at its own time.
            StartCoroutine(WaitStopInfoView());

        }

        public override void Close()
        {
            animator.Play("Out");
        }

        private IEnumerator WaitStopInfoView(float waittime = 2f)
        {
            float currentTime = 0f;

            while (currentTime < waittime)
            {
                // Adds scaled frame time, so the two seconds stretch or shrink with
                // Time.timeScale.
                currentTime += Time.deltaTime;
                yield return null;
            }

            Close();
        }         
    }
}
