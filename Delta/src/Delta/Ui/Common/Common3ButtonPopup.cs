/*
 * A three-button pop-up with per-button width and visibility. Initialize sets the localized
 * labels, title and body. For each button it either applies the caption and an optional width or
 * deactivates the button's game object when its Param is null, and it stores all three Params.
 * EnterAction binds the buttons to Event1, Event2 and Event3. Each handler plays its Param's
 * sound, then either hands the action to Close or runs it while staying open, and it closes
 * plainly when the Param is null.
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
    public class Common3ButtonPopup : PopupBase
    {
        /// <summary>
        /// Same as the two-button Param, plus width. A negative width, including the default -1,
        /// keeps the button's own width; zero or more sets it through SetWidth.
        /// </summary>
        public class Param
        {
            public string title;
            public string se;
            public Action action;
            public bool isClose;
            public float width;
            public Param(string _title, Action _action = null, bool close = true, string _se = "", float _width = -1)
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
                width = _width;
            }
        }
        [SerializeField] protected UiColliderCallbacker eventButton1;
        [SerializeField] protected UiColliderCallbacker eventButton2;
        [SerializeField] protected UiColliderCallbacker eventButton3;
        [SerializeField] Text mTitle;
        [SerializeField] protected Text mBody;
        Param mButtonParam1 = null;
        Param mButtonParam2 = null;
        Param mButtonParam3 = null;
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMON3BUTTON))]
        private Text[] localizeTexts;

        public void Initialize(string title, string body, Param btn1 = null, Param btn2 = null, Param btn3 = null)
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMON3BUTTON)));

            if (mTitle) mTitle.text = title;
            // The body is set as given, without the line breaking and maxWord clamp that the
            // two-button pop-up applies.
            if (mBody) mBody.text = body;
            if (eventButton1)
            {
                if (btn1 != null)
                {
                    eventButton1.SetText = btn1.title;
                    SetWidth(eventButton1, btn1.width);
                }
                else
                {
                    // A null Param hides this button. Initialize never sets a button active again,
                    // so a button hidden by one call stays hidden through later calls on the same
                    // instance.
                    eventButton1.gameObject.SetActive(false);
                }
            }

            if (eventButton2)
            {
                if (btn2 != null)
                {
                    eventButton2.SetText = btn2.title;
                    SetWidth(eventButton2, btn2.width);
                }
                else
                {
                    eventButton2.gameObject.SetActive(false);
                }
            }

            if (eventButton3)
            {
                if (btn3 != null)
                {
                    eventButton3.SetText = btn3.title;
                    SetWidth(eventButton3, btn3.width);
                }
                else
                {
                    eventButton3.gameObject.SetActive(false);
                }
            }

            // These are stored even when null, so a handler that is somehow still invoked for a
            // hidden button falls back to a plain close.
            mButtonParam1 = btn1;
            mButtonParam2 = btn2;
            mButtonParam3 = btn3;
        }

        /// <summary>
        /// Writes the width both to the RectTransform's sizeDelta.x and, when the button has one,
        /// to its LayoutElement's minWidth, which a layout group reads. For example, width 240
        /// gives sizeDelta.x 240 and minWidth 240, while -1 changes neither.
        /// </summary>
        private void SetWidth(UiColliderCallbacker collider, float width)
        {
            if(width >= 0)
            {
                RectTransform rct;
                LayoutElement le;
                if (collider.transform.TryGetComponent(out rct))
                {
                    // sizeDelta is a struct, so it is copied, edited and assigned back. Only x
                    // changes; the height keeps its value.
                    var rctsize = rct.sizeDelta;
                    rctsize.x = width;
                    rct.sizeDelta = rctsize;
                }
                if(collider.transform.TryGetComponent(out le))
                {
                    le.minWidth = width;
                }
            }
        }

        /// <summary>
        /// With isClose set, the action is passed to Close as its callback; otherwise it runs
        /// immediately and the pop-up stays open. The optional sound plays before either path.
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
        /// This is the Event1 flow, driven by the second button's Param.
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

        /// <summary>
        /// This is the Event1 flow, driven by the third button's Param.
        /// </summary>
        public void Event3()
        {
            if (mButtonParam3 != null)
            {
                if (!string.IsNullOrEmpty(mButtonParam3.se))
                {
                    IWAudioManager.Instance.PlaySound(mButtonParam3.se, null, null, false);
                }
                if (mButtonParam3.isClose)
                {
                    Close(() =>
                    {
                        mButtonParam3.action?.Invoke();
                    });
                }
                else
                {
                    mButtonParam3.action?.Invoke();
                }
            }
            else
            {
                Close();
            }
        }

        protected override IEnumerator EnterAction()
        {
            // Every button, hidden or not, gets cleared and rebound on entry. The buttons are used
            // without null checks.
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
