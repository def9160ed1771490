/*
 * A popup with a text input, a message label and two buttons, each configured by a Param.
 * Initialize fills the input and label and stores the Params. EnterAction then binds the buttons
 * to Event1 and Event2, which play the Param's sound, run its action and close the popup as the
 * Param asks.
 */
using Delta.Ui.GameMenu;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Sound;

namespace Delta.Ui.Common.NetworkTest
{
    public class InquiryTestPopup : PopupBase
    {
        /// <summary>
        /// Describes one button: label, optional sound name, action, and whether pressing it closes
        /// the popup before the action runs.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            bool close;
            /// <summary>
            /// This overload copies close into isClose and leaves se null, so no sound plays.
            /// </summary>
            public Param(string title, Action action, bool close)
            {
                this.title = title;
                this.action = action;
                this.close = close;
                this.isClose = close;
            }

            /// <summary>
            /// The default empty se plays no sound, and close defaults to true.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        [SerializeField]
        private InputField mailAddress_;
        [SerializeField]
        private Text errorLog_;
        [SerializeField]
        protected UiColliderCallbacker eventButton1;
        [SerializeField]
        protected UiColliderCallbacker eventButton2;


        private Param buttonParam1_;
        private Param buttonParam2_;

        public InputField mailAddress => mailAddress_;
        public UiColliderCallbacker eventbtn => eventButton1;
        public Param buttonParam1 => buttonParam1_;
        public Param buttonParam2 => buttonParam2_;
        public void Initialize(string name, string profileText, Param btn1 = null, Param btn2 = null)
        {
            // A null or empty name keeps the current input text.
            if (!string.IsNullOrEmpty(name))
            {
                mailAddress_.text = name;
            }

            if (!errorLog_.gameObject.activeSelf)
            {
                errorLog_.text = profileText;
            }
            else
            {
                errorLog_.text = profileText;
            }

            // Titles change only when both the Param and its button exist. Params are stored even
            // when null, and a null Param makes that button simply close the popup.
            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }

            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }

            buttonParam1_ = btn1;
            buttonParam2_ = btn2;

        }
        /// <summary>
        /// Returning '\0' drops any character that WordChecker finds not displayable; all other
        /// characters pass unchanged.
        /// </summary>
        private char ValidateInput(string text, int index, char addedChar)
        {
            if (!WordChecker.IsDisplayable(addedChar))
            {
                return '\0';
            }

            return addedChar;

        }
        public void Cancel()
        {
            Close(null);
        }

        /// <summary>
        /// With isClose, the action runs in the Close callback; otherwise it runs at once and the
        /// popup stays open.
        /// </summary>
        public void Event1()
        {
            if (buttonParam1_ != null)
            {
                if (!string.IsNullOrEmpty(buttonParam1_.se)) IWAudioManager.Instance.PlaySound(buttonParam1_.se, null, null);

                if (buttonParam1_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam1_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam1_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        /// <summary>
        /// Same flow as Event1, using the second button's Param.
        /// </summary>
        public void Event2()
        {
            if (buttonParam2_ != null)
            {
                if (!string.IsNullOrEmpty(buttonParam2_.se)) IWAudioManager.Instance.PlaySound(buttonParam2_.se, null, null);

                if (buttonParam2_.isClose)
                {
                    Close(() =>
                    {
                        buttonParam2_.action?.Invoke();
                    });
                }
                else
                {
                    buttonParam2_.action?.Invoke();
                }
            }
            else
            {
                Close(null);
            }
        }

        /// <summary>
        /// Clears old callbacks before binding each button to its event method, then continues the
        /// base enter sequence.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;

            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;


            yield return base.EnterAction();
        }
    }
}
