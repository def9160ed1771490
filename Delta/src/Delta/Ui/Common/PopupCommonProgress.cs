/*
 * Shows a progress gauge with a percentage label and an optional cancel button. Setting progress
 * clamps the value and updates the gauge and the label together. Cancel closes the popup and hands
 * onCancel to Close to run afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 進み具合のバーとキャンセルボタンのポップアップ。キャンセルで閉じてから onCancel を呼ぶ
    /// </summary>
    public class PopupCommonProgress : PopupBase
    {
        [SerializeField] Text mTitle;
        [SerializeField] Text mBody;
        [SerializeField] Image mGauge;
        [SerializeField] Text mProgressText;
        [SerializeField] UiColliderCallbacker cancelButton;

        private Action onCancel;
        private float mProgress;

        /// <summary>
        /// 進み具合(0 から 1)
        /// </summary>
        public float progress
        {
            get { return mProgress; }
            set
            {
                // Clamping keeps the gauge and the text in step. For example, 0.456 fills 0.456
                // and reads "45%" because the int cast truncates, and 1.5 becomes 1 and "100%".
                mProgress = Mathf.Clamp01(value);
                if (mGauge) mGauge.fillAmount = mProgress;
                if (mProgressText) mProgressText.text = ((int)(mProgress * 100f)) + "%";
            }
        }

        /// <summary>
        /// isCancelEnabled が false ならキャンセルボタンを出さない
        /// </summary>
        public void Initialize(string title, string body, Action cancel, bool isCancelEnabled)
        {
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            onCancel = cancel;
            // Resets the gauge and the label to 0 and "0%" on every Initialize.
            progress = 0f;
            if (cancelButton)
            {
                // A hidden cancel button is still bound, so Cancel works if the button is shown
                // later.
                cancelButton.gameObject.SetActive(isCancelEnabled);
                cancelButton.ClearCallback();
                cancelButton.Callback = Cancel;
            }
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public void Cancel()
        {
            Close(onCancel);
        }
    }
}
