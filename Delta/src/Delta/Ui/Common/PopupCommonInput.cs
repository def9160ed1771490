/*
 * Shows a popup with a title, body text, an input field and two buttons, each set up by a Param
 * whose action reads the field through GetInputString. Initialize stores the two Params and
 * EnterAction binds the buttons to Event1 and Event2. Both buttons route into Execute. Execute
 * plays the Param's sound and then either closes first and runs the action afterwards, or runs the
 * action with the popup still open.
 */
using System;
using System.Collections;
using Delta.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 入力欄と 2 つのボタンのポップアップ。ボタンの処理の中で GetInputString で入力を読む
    /// </summary>
    public class PopupCommonInput : PopupBase
    {
        /// <summary>
        /// ボタンの設定
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            /// <summary>
            /// The defaults give a button that closes the popup, plays no sound and runs nothing;
            /// an empty se is skipped in Execute.
            /// </summary>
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
        [SerializeField] Text mTitle;
        [SerializeField] protected Text mBody;
        [SerializeField] protected InputField mInputField;

        Param mButtonParam1 = null;
        Param mButtonParam2 = null;

        public void Initialize(string title, string body, Param btn1 = null, Param btn2 = null)
        {
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            // Button text changes only when a Param is given. With a null Param the prefab's label
            // stays, and pressing that button just closes the popup.
            if (btn1 != null && eventButton1) eventButton1.SetText = btn1.title;
            if (btn2 != null && eventButton2) eventButton2.SetText = btn2.title;
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        /// <summary>入力された文字列</summary>
        public string GetInputString()
        {
            // Returns an empty string when no input field is assigned, so callers never get null
            // from here.
            return mInputField ? mInputField.text : "";
        }

        public void SetInputString(string text)
        {
            if (mInputField) mInputField.text = text;
        }

        public void SetInputContentType(InputField.ContentType contentType)
        {
            if (mInputField) mInputField.contentType = contentType;
        }

        public void SetInputInteractable(bool interactable)
        {
            if (mInputField) mInputField.interactable = interactable;
        }

        /// <summary>
        /// 0 以上の整数だけを入力できるようにする(数字以外の文字は入らない)
        /// </summary>
        public void AddIntegerPlus()
        {
            if (mInputField)
            {
                // Returning '\0' from onValidateInput makes the InputField drop the typed
                // character, so only the digits 0-9 get in. With no minus sign or point accepted,
                // the text is either a non-negative whole number or empty.
                mInputField.onValidateInput = (text, charIndex, addedChar) => char.IsDigit(addedChar) ? addedChar : '\0';
            }
        }

        public void Event1()
        {
            Execute(mButtonParam1);
        }

        public void Event2()
        {
            Execute(mButtonParam2);
        }

        /// <summary>
        /// 音を鳴らし、閉じる設定なら閉じてから、そうでなければその場で処理する。設定が無ければ閉じる
        /// </summary>
        private void Execute(Param param)
        {
            // A button with no Param still works as a plain close button.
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
                // With isClose the action is passed to Close as its callback, so it runs only
                // after closing completes. Otherwise the popup stays open and the action runs at
                // once.
                Close(() => param.action?.Invoke());
            }
            else
            {
                param.action?.Invoke();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // The buttons are bound each time the popup enters, with each callback cleared before
            // binding, so each button calls this popup's Event1 or Event2.
            eventButton1.ClearCallback();
            eventButton1.Callback = Event1;
            eventButton2.ClearCallback();
            eventButton2.Callback = Event2;

            yield return base.EnterAction();
        }
    }
}
