/*
 * Shows a message popup with a single OK button and an optional close button. Initialize fills the
 * localized labels and texts, stores the decide action and hands afterClose to the base popup's
 * after-close callback. It can also hide PopupManager's mask so that input behind the popup stays
 * live. Decision closes the popup and then runs decide and, if asked, a return to the title.
 * LeaveAction puts the mask back only when this popup hid it.
 */
using System;
using System.Collections;
using Delta.Core.Language;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// OK ボタンだけのポップアップ。OK で閉じ、閉じた後に decide、続いて afterClose を呼ぶ。
    /// OK 以外で閉じられたとき(CloseAllPopup など)は afterClose だけを呼ぶ
    /// </summary>
    public class PopupCommonOk : PopupBase
    {
        /// <summary>プレハブのパス</summary>
        public const string prefabPath = "Prefab/Menu/_Main/PopupCommon_ok";

        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Text bodyText;
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK))]
        private Text[] localizeTexts;
        /// <summary>閉じるボタン(押すと decide を呼ばずに閉じる)</summary>
        [SerializeField]
        private Button closeButton;

        private Action decideAction;
        /// <summary>
        /// Remembers that this popup turned the shared mask off, so LeaveAction turns it back on,
        /// while popups that never hid it leave the mask alone.
        /// </summary>
        private bool isMaskHidden;
        private bool isRebootTitle;

        /// <summary>
        /// notBlock が true なら後ろの入力を止めるマスクを出さない。
        /// showCloseButton / isCloseButtonEnabled が true なら閉じるボタンを出す。
        /// rebootTitle が true なら OK で閉じた後にタイトルへ戻る
        /// </summary>
        public void Initialize(string title, string body, Action decide = null, Action afterClose = null, bool notBlock = false,
            bool showCloseButton = false, bool isCloseButtonEnabled = false, bool rebootTitle = false)
        {
            // The labels are filled by the names of TEXT_UI_POPUPCOMMONOK, the same enum that
            // names the localizeTexts slots in the inspector.
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK)));
            if (titleText) titleText.text = title;
            if (bodyText) bodyText.text = body;
            decideAction = decide;
            afterCloseAnimationCallback = afterClose;
            isRebootTitle = rebootTitle;
            if (closeButton)
            {
                // Either flag shows the button. Its listeners are removed before adding one, so
                // repeated Initialize calls do not stack extra Close calls.
                closeButton.gameObject.SetActive(showCloseButton || isCloseButtonEnabled);
                closeButton.onClick.RemoveAllListeners();
                closeButton.onClick.AddListener(() => Close());
            }

            // Without a PopupManager the mask is left as it is and isMaskHidden stays false, so
            // LeaveAction skips restoring it.
            if (notBlock && PopupManager.HasInstance)
            {
                PopupManager.Instance.HidePopupMask();
                isMaskHidden = true;
            }
        }

        /// <summary>
        /// OK ボタン
        /// </summary>
        public void Decision()
        {
            Close(() =>
            {
                decideAction?.Invoke();
                // Runs after decide, so decide's work is done before the menu goes back to the
                // title. Without a MainScene the return is skipped.
                if (isRebootTitle && Delta.Ui.GameMenu.MainScene.HasInstance)
                {
                    Delta.Ui.GameMenu.MainScene.Instance.BackToTitle();
                }
            });
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
            // The mask is restored after the base leave, so it stays hidden until the leave has
            // finished.
            if (isMaskHidden && PopupManager.HasInstance)
            {
                PopupManager.Instance.SetPopupMask();
            }
        }
    }
}
