/*
 * A two-button popup with a title and two body texts. Initialize writes the texts, labels each
 * button that has a Param and stores both Params. EnterAction binds the buttons to Event1 and
 * Event2. These play the Param's sound, then close with the action as Close's callback or run the
 * action directly, and just close when no Param was given.
 */
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Sound;

using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class TestStartPopup : PopupBase
    {

        [SerializeField]
        protected UiColliderCallbacker eventButton1 = null;
        [SerializeField]
        protected UiColliderCallbacker eventButton2 = null;

        [SerializeField]
        private Text mTitle = null;
        [SerializeField]
        protected Text mBody1 = null;
        [SerializeField]
        protected Text mBody2 = null;

        private Param mButtonParam1 = null;
        private Param mButtonParam2 = null;

        /// <summary>
        /// Exposes the first button so callers can reach it directly.
        /// </summary>
        public UiColliderCallbacker eventbtn
        {
            get { return eventButton1; }
        }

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
        /// mTitle is optional, but mBody1 and mBody2 are written unchecked, so both must be
        /// assigned in the prefab. Button visibility is not changed: a button without a Param keeps
        /// its prefab label and closes the popup when pressed.
        /// </summary>
        public void Initialize(string title, string body1,string body2,Param btn1 = null, Param btn2 = null)
        {
            if (mTitle)
            {
                mTitle.text = title;
            }
            mBody1.text = body1;
            mBody2.text = body2;

            if (btn1 != null && eventButton1)
            {
                eventButton1.SetText = btn1.title;
            }
            if (btn2 != null && eventButton2)
            {
                eventButton2.SetText = btn2.title;
            }

            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        public void Event1()
        {
            if (mButtonParam1 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam1.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam1.se);
                }
                if (mButtonParam1.isClose)
                {
                    // The lambda reads mButtonParam1 when it runs, so if Initialize ran again
                    // before then, the newer Param's action is used.
                    Close(() => mButtonParam1.action?.Invoke());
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

        public void Event2()
        {
            if (mButtonParam2 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam2.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam2.se);
                }
                if (mButtonParam2.isClose)
                {
                    Close(() => mButtonParam2.action?.Invoke());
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

        /// <summary>
        /// Handlers are bound on each entry, after ClearCallback on each button, and before the
        /// base enter sequence.
        /// </summary>
        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = () => Event1();

            eventButton2.ClearCallback();
            eventButton2.Callback = () => Event2();

            yield return base.EnterAction();
        }
    }
}
