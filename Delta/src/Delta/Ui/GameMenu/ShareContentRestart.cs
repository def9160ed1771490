/*
 * Shows a restart panel for content sharing and hides it through animator states, either on its
 * own or as a hand-off to a shared content viewer. Open and Close only switch the In and Out
 * states and the isView flag. The CloseToContentView methods also start a coroutine that waits for
 * the Out animation to finish and then asks a share manager to build the content popup. The
 * restart button's action is supplied from outside.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Ui.Common;
using Delta.Core.Utility;
using Delta.Core.Language;
using Delta.Avatar;
using System.Collections;
using System.Collections.Generic;
using Delta.Ui.GameMenu.ShareContent;
using UnityEngine.Events;
using System;

namespace Delta.Ui.GameMenu
{
    public class ShareContentRestart : MenuBase
    {
        /// <summary>
        /// Filled in Initialize by the localization manager, paired with the names of this enum.
        /// </summary>
        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_SHARERESTARTINFO))]
        private Text[] localizeTexts;

        [SerializeField] private Button restartBtn;
        [SerializeField] private Animator animator;

        private bool isView = false;
        public bool isView_ { get { return isView; } }

        public override void Initialize(string option = null)
        {
            // ローカライズ処理
            Singleton<LocalizeTextManager>.Instance.SetUITexts(this.transform, localizeTexts, System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_SHARERESTARTINFO)));

            animator.Play("Idle");
        }

        /// <summary>
        /// リスタートUI開く.
        /// </summary>
        public void Open()
        {
            animator.Play("In");
            isView = true;
        }

        /// <summary>
        /// リスタートUI閉じる.
        /// </summary>
        public override void Close()
        {
            animator.Play("Out");
            isView = false;
        }

        /// <summary>
        /// リスタートUIを閉じてコンテンツビュー開く.
        /// </summary>
        public void CloseToContentView(int bankIdx, int curPage, float scaleValue, Vector3 imgPos, Vector2 pointerPos, Action closeAction = null)
        {
            animator.Play("Out");
            StartCoroutine(WaitAnimEnd(bankIdx, curPage, scaleValue, imgPos, pointerPos, closeAction));

            // Cleared right away, so isView_ already reads false while the Out animation is still
            // playing.
            isView = false;
        }

        public void CloseToContentView2(ShareContentManager.ContentParam contentParam, Action closeAction = null)
        {
            animator.Play("Out");
            StartCoroutine(WaitAnimEnd2(contentParam, closeAction));

            isView = false;
        }

        private IEnumerator WaitAnimEnd(int bankIdx, int curPage, float scaleValue, Vector3 imgPos, Vector2 pointerPos, Action closeAction = null)
        {
            // Waiting a frame lets the animator enter the Out state first; sampling at once could
            // read the previous state's normalizedTime and skip the wait.
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);

            // A user whose character uuid differs from the host uuid gets the guest sharing state;
            // the host gets the host state, with the same view parameters.
            if (SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid != SingletonMonoBehaviour<ShareContentsManager>.Instance.hostUuid)
            {
                SingletonMonoBehaviour<ShareContentsManager>.Instance.CreateSharePDFContents(bankIdx, curPage, scaleValue, imgPos, pointerPos, ContentsShare.Popup_ShareContents.UI_STATE.UI_STATE_GUEST_SHARING, closeAction);
            }
            else
            {
                SingletonMonoBehaviour<ShareContentsManager>.Instance.CreateSharePDFContents(bankIdx, curPage, scaleValue, imgPos, pointerPos, ContentsShare.Popup_ShareContents.UI_STATE.UI_STATE_HOST, closeAction);
            }
        }

        private IEnumerator WaitAnimEnd2(ShareContentManager.ContentParam contentParam, Action closeAction = null)
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);

            // The popup is always created in Sharing mode, whatever uiType the caller set.
            contentParam.uiType = PdfContentViewer.uiType.Sharing;

            SingletonMonoBehaviour<ShareContentManager>.Instance.CreateShareContentPopup(contentParam, closeAction);
        }

        public void SetRestartAction(UnityAction action)
        {
            // Nothing removes listeners here, so each call adds one more action that runs on every
            // click.
            restartBtn.onClick.AddListener(action);
        }
    }
}
