/*
 * A two-button pop-up. Initialize can push it toward the viewer, then sets the localized labels,
 * the title, the line-broken body and the button captions, and it keeps each button's Param. On
 * entry, EnterAction binds the two collider buttons to Event1 and Event2. Each handler reads its
 * stored Param to play a sound, then either hands the action to Close or runs it while the pop-up
 * stays open. A button with no Param just closes.
 */
using System.Collections;
using UnityEngine;
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine.UI;
using Delta.Sound;

namespace Delta.Ui.Common
{
    public class Common2ButtonPopup : PopupBase
    {
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] Text mTitle;
        [SerializeField] protected Text mBody;
        /// <summary>
        /// Describes one button: its caption, an optional sound name played on press (empty plays
        /// none), an action, and whether pressing closes the pop-up. The defaults are no action,
        /// close on press and no sound.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }
        /// <summary>
        /// These stay null until Initialize supplies a Param, and Event1 and Event2 treat null as a
        /// plain close.
        /// </summary>
        Param mButtonParam1 = null;
        Param mButtonParam2 = null;
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMON2BUTTON))]
        private Text[] localizeTexts;

        public UiColliderCallbacker eventbtn => eventButton1;

        /// <summary>
        /// maxWord is clamped to the range 1000 to 2000 before line breaking. For example, 500
        /// becomes 1000 and 3000 becomes 2000.
        /// distancefromFront: the pop-up is moved this far toward the viewer (local -z) so it shows in front of the UI behind it.
        /// </summary>
        public void Initialize( string title, string body, Param btn1 = null, Param btn2 = null, int maxWord = 1000, float distancefromFront = 0f)
        {
            // Zero skips the move. The offset is added to the current local position, so repeated
            // Initialize calls on one instance push the pop-up further each time.
            if (distancefromFront != 0f)
                transform.localPosition += new Vector3(0f, 0f, -distancefromFront);

            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMON2BUTTON)));

            if (mTitle) mTitle.text = title;

            if (mBody)
            {
                maxWord = Mathf.Clamp(maxWord, 1000, 2000);
                mBody.text = LocalizeTextManager.Instance.LineBreakText(body, mBody, maxWord);
            }

            // A null Param leaves the button's existing caption and keeps it active, unlike the
            // three-button pop-up, which hides it.
            if (btn1 != null && eventButton1)
                eventButton1.SetText = btn1.title;

            if (btn2 != null && eventButton2)
                eventButton2.SetText = btn2.title;

            // These are stored even when null, so a call without Params turns both buttons into
            // plain close buttons.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        /// <summary>
        /// With isClose set, the action is handed to Close as its callback instead of being invoked
        /// here. Without it, the action runs at once and the pop-up stays open. The sound plays
        /// first in both cases.
        /// </summary>
        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se, null, null, false);
                }
                if (mButtonParam1.isClose)
                {
                    Close(() =>
                    {
                        mButtonParam1.action?.Invoke();
                    });
                }
                else
                {
                    mButtonParam1.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// This is the same flow as Event1, driven by the second button's Param.
        /// </summary>
        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se, null, null, false);
                }
                if (mButtonParam2.isClose)
                {
                    Close(() =>
                    {
                        mButtonParam2.action?.Invoke();
                    });
                }
                else
                {
                    mButtonParam2.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // Clearing first drops any handler an earlier use left on each button before Event1
            // and Event2 are bound. The buttons are used without the null checks that Initialize
            // applies.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;

            yield return base.EnterAction();
        }
    }
}
