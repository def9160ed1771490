/*
 * A popup with up to four configurable buttons. Initialize fills the texts, stores one Param per
 * button slot and shows only the slots that received a Param. EnterAction runs when the popup
 * opens and binds each button to Event with that button's slot index. Event plays the Param's
 * sound, then either closes the popup and runs the action after it is gone, or runs the action and
 * leaves the popup open.
 */
using System;
using System.Collections;
using Delta.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ボタンが 4 つまでのポップアップ。設定の無いボタンは出さない
    /// </summary>
    public class Common4ButtonPopup : PopupBase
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
            /// close defaults to true, so a Param closes the popup unless told otherwise; an empty
            /// se plays no sound.
            /// </summary>
            public Param(string _title, Action _action = null, bool close = true, string _se = "")
            {
                title = _title;
                action = _action;
                isClose = close;
                se = _se;
            }
        }

        [SerializeField] protected UiColliderCallbacker[] eventButtons = new UiColliderCallbacker[4];
        [SerializeField] Text mTitle;
        [SerializeField] protected Text mBody;

        private Param[] mButtonParams = new Param[4];

        public void Initialize(string title, string body, Param btn1 = null, Param btn2 = null, Param btn3 = null, Param btn4 = null)
        {
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            mButtonParams = new[] { btn1, btn2, btn3, btn4 };
            // The loop is bounded by both arrays, so a prefab with fewer than four buttons works,
            // and any button past the fourth keeps its prefab state.
            for (int i = 0; i < eventButtons.Length && i < mButtonParams.Length; i++)
            {
                if (!eventButtons[i])
                {
                    continue;
                }
                eventButtons[i].gameObject.SetActive(mButtonParams[i] != null);
                if (mButtonParams[i] != null)
                {
                    eventButtons[i].SetText = mButtonParams[i].title;
                }
            }
        }

        /// <summary>
        /// index 番目のボタン。音を鳴らし、閉じる設定なら閉じてから、そうでなければその場で処理する
        /// </summary>
        private void Event(int index)
        {
            // A button past the fourth, or a slot with no Param (also the case if Initialize was
            // never called), closes the popup when pressed.
            Param param = index < mButtonParams.Length ? mButtonParams[index] : null;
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
                // The action runs as Close's after-close callback, so it fires after the popup has
                // been removed from PopupManager and destroyed.
                Close(() => param.action?.Invoke());
            }
            else
            {
                param.action?.Invoke();
            }
        }

        protected override IEnumerator EnterAction()
        {
            for (int i = 0; i < eventButtons.Length; i++)
            {
                // The index is copied on each pass so that every lambda captures its own slot
                // number rather than the shared loop variable.
                int index = i;
                if (eventButtons[i])
                {
                    eventButtons[i].ClearCallback();
                    eventButtons[i].Callback = () => Event(index);
                }
            }
            yield return base.EnterAction();
        }
    }
}
