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

        private Action decideAction;
        private bool isMaskHidden;

        /// <summary>
        /// notBlock が true なら後ろの入力を止めるマスクを出さない
        /// </summary>
        public void Initialize(string title, string body, Action decide = null, Action afterClose = null, bool notBlock = false)
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPCOMMONOK)));
            if (titleText) titleText.text = title;
            if (bodyText) bodyText.text = body;
            decideAction = decide;
            afterCloseAnimationCallback = afterClose;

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
            Close(decideAction);
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
            if (isMaskHidden && PopupManager.HasInstance)
            {
                PopupManager.Instance.SetPopupMask();
            }
        }
    }
}
