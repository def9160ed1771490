/*
 * A single-button pop-up. Initialize fills the localized labels, title and body and keeps an
 * optional after-close callback, and Decision closes the pop-up through the base Close; the enter
 * and leave coroutines only defer to PopupBase.
 */
using System;
using System.Collections;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class Common0ButtonPopup : PopupBase
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text bodyText;
        [SerializeField]
        [EnumNamedArray( typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK) )]
        private Text[] localizeTexts;

        public void Initialize(string title, string body, Action afterClose = null)
        {
            // The labels array is passed together with the TEXT_UI_POPUPCOMMONOK enum names, whose
            // order matches the array's named slots.
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK)));
            titleText.text = title;
            bodyText.text = body;
            // afterClose may be null; each Initialize replaces whatever callback an earlier call
            // stored in the inherited field.
            afterCloseAnimationCallback = afterClose;
        }

        public void Decision()
        {
            Close();
        }

        protected override IEnumerator EnterAction()
        {
            yield return base.EnterAction();
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
    }
}
