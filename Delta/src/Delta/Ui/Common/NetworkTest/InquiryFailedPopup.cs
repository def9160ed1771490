using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common.NetworkTest
{
    /// <summary>
    /// Shown when the inquiry could not be sent: the message, the address to mail the results to,
    /// and two buttons. A button whose Param keeps the popup open only runs its action.
    /// </summary>
    public class InquiryFailedPopup : PopupBase
    {
        public class Param
        {
            public string title;
            public Action action;
            public bool isClose;
            public Param(string _title, Action _action = null, bool close = true)
            {
                title = _title;
                action = _action;
                isClose = close;
            }
        }

        [SerializeField] private UiColliderCallbacker eventButton1;
        [SerializeField] private UiColliderCallbacker eventButton2;
        [SerializeField] private Text mTitle;
        [SerializeField] private Text mBody;
        [SerializeField] private InputField mMailAddress;

        private Param mButtonParam1 = null;
        private Param mButtonParam2 = null;

        public void Initialize(string title, string body, string mailAddress, Param btn1, Param btn2)
        {
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            // An input field, so the address can be selected and copied.
            if (mMailAddress) mMailAddress.text = mailAddress;
            if (btn1 != null && eventButton1) eventButton1.SetText = btn1.title;
            if (btn2 != null && eventButton2) eventButton2.SetText = btn2.title;
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
        }

        private void OnButton(Param param)
        {
            if (param == null)
            {
                Close();
            }
            else if (param.isClose)
            {
                Close(() => param.action?.Invoke());
            }
            else
            {
                param.action?.Invoke();
            }
        }

        protected override IEnumerator EnterAction()
        {
            eventButton1.ClearCallback();
            eventButton1.Callback = () => OnButton(mButtonParam1);
            eventButton2.ClearCallback();
            eventButton2.Callback = () => OnButton(mButtonParam2);

            yield return base.EnterAction();
        }
    }
}
