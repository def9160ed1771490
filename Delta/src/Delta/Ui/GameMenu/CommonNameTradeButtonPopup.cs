/*
 * Shows a confirm popup with a title, three body texts and a scrolling message, plus up to three
 * buttons, each described by a Param. Initialize fills the texts, stores the Params and shows or
 * hides each button. EnterAction runs when the popup opens and binds the three buttons to
 * Event1–3. These route through Execute, which plays the sound and then either closes the popup
 * and runs the action afterwards, or runs the action with the popup still open.
 */
using System;
using System.Collections;
using Delta.Sound;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 名刺交換の確認のポップアップ。本文 2 つの間に相手のアンケートの回答をスクロールで出し、ボタンは 3 つまで
    /// </summary>
    public class CommonNameTradeButtonPopup : PopupBase
    {
        /// <summary>
        /// ボタンの設定
        /// </summary>
        public class Param
        {
            /// <summary>
            /// Button label.
            /// </summary>
            public string title;
            /// <summary>
            /// Sound name played on press; an empty string means no sound.
            /// </summary>
            public string se;
            public Action action;
            /// <summary>
            /// When true the action runs after the popup closes; when false it runs with the popup
            /// left open.
            /// </summary>
            public bool isClose;
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] protected UiColliderCallbacker eventButton3;
        [SerializeField] Text mTitle;
        [SerializeField] Text mBody;
        [SerializeField] Text mScrollMsg;
        [SerializeField] Text mBody2;
        [SerializeField] Text mBody3;

        /// <summary>
        /// Stored so Event1–3 can read the settings at press time, after Initialize has returned.
        /// </summary>
        Param mButtonParam1 = null;
        Param mButtonParam2 = null;
        Param mButtonParam3 = null;

        public void Initialize(string title, string body, string scrollMsg, string body2, string body3, Param btn1 = null, Param btn2 = null, Param btn3 = null)
        {
            // Every text field is optional, and an unassigned one is skipped.
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            SetScrollMsgArea(scrollMsg);
            if (mBody2) mBody2.text = body2;
            if (mBody3) mBody3.text = body3;

            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
            SetButton(eventButton1, btn1);
            SetButton(eventButton2, btn2);
            SetButton(eventButton3, btn3);
        }

        /// <summary>
        /// スクロールで出す文(アンケートの回答)を変える
        /// </summary>
        public void SetScrollMsgArea(string msg)
        {
            if (mScrollMsg) mScrollMsg.text = msg;
        }

        /// <summary>
        /// 1 つ目のボタンを押したら閉じるようにする
        /// </summary>
        public void SetButtonParam1()
        {
            // Switches an already configured first button to close-then-act. Does nothing if there
            // is no first button.
            if (mButtonParam1 != null)
            {
                mButtonParam1.isClose = true;
            }
        }

        private static void SetButton(UiColliderCallbacker button, Param param)
        {
            if (!button)
            {
                return;
            }
            // A null Param hides the button; only a non-null one gets a label.
            button.gameObject.SetActive(param != null);
            if (param != null)
            {
                button.SetText = param.title;
            }
        }

        public void Event1() { Execute(mButtonParam1); }
        public void Event2() { Execute(mButtonParam2); }
        public void Event3() { Execute(mButtonParam3); }

        /// <summary>
        /// 音を鳴らし、閉じる設定なら閉じてから、そうでなければその場で処理する。設定が無ければ閉じる
        /// </summary>
        private void Execute(Param param)
        {
            // A press on a button with no setting simply closes the popup.
            if (param == null)
            {
                Close();
                return;
            }
            if (!string.IsNullOrEmpty(param.se))
            {
                IWAudioManager.Instance.PlaySound(param.se, null, null, false);
            }
            if (param.isClose)
            {
                // The action is passed as the close callback, so it runs after the close finishes
                // rather than before.
                Close(() => param.action?.Invoke());
            }
            else
            {
                param.action?.Invoke();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // Old callbacks are cleared first, so reopening the popup does not stack handlers on
            // the same button.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;
            eventButton3.ClearCallback();
            eventButton3.Callback = Event3;

            yield return base.EnterAction();
        }
    }
}
