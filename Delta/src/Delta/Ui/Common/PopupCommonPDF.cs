/*
 * Shows two page images with tap areas for reading a document spread by spread. The popup holds no
 * pages itself: it turns taps into NextAction or PrevAction calls, and the caller swaps the images
 * exposed through LeftPage and RightPage. isLeftDirection decides which side means next. With it
 * true, the left page calls NextAction and the right page calls PrevAction. ChangeDirection swaps
 * the two and reports the new value through OnUpdate.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 見開きで PDF を読むポップアップ。左右のページを押すとページをめくる。
    /// 読む向きが左(右開き)なら左のページで次へ、右のページで前へ進む
    /// </summary>
    public class PopupCommonPDF : PopupBase
    {
        [SerializeField] Text mTitle;
        [SerializeField] Text mBody;
        [SerializeField] private Image leftPage;
        [SerializeField] private Image rightPage;
        [SerializeField] private UiColliderCallbacker leftPageCallbacker;
        [SerializeField] private UiColliderCallbacker rightPageCallbacker;

        /// <summary>次のページへ</summary>
        public Action NextAction { get; set; }

        /// <summary>前のページへ</summary>
        public Action PrevAction { get; set; }

        /// <summary>読む向きが変わったとき(true なら左へ読む)</summary>
        public Action<bool> OnUpdate { get; set; }

        /// <summary>閉じ始めたとき</summary>
        public Action OnClose { get; set; }

        /// <summary>閉じるアニメーションの後</summary>
        public Action AfterCloseAnimationCallback
        {
            // Exposes the base popup's after-close callback so a caller can set it after opening.
            get { return afterCloseAnimationCallback; }
            set { afterCloseAnimationCallback = value; }
        }

        public Image LeftPage { get { return leftPage; } }
        public Image RightPage { get { return rightPage; } }
        public UiColliderCallbacker LeftPageCallbacker { get { return leftPageCallbacker; } }
        public UiColliderCallbacker RightPageCallbacker { get { return rightPageCallbacker; } }

        /// <summary>左へ読むか</summary>
        private bool isLeftDirection = true;

        public void Initialize(string title, string body)
        {
            if (mTitle) mTitle.text = title;
            if (mBody) mBody.text = body;
            // Each Initialize starts in the left direction again, without calling OnUpdate.
            isLeftDirection = true;
            if (leftPageCallbacker)
            {
                leftPageCallbacker.ClearCallback();
                // The lambdas read isLeftDirection at click time, so ChangeDirection takes effect
                // without rebinding. After one change, the left page calls PrevAction and the
                // right page calls NextAction.
                leftPageCallbacker.Callback = () => Turn(isLeftDirection);
            }
            if (rightPageCallbacker)
            {
                rightPageCallbacker.ClearCallback();
                rightPageCallbacker.Callback = () => Turn(!isLeftDirection);
            }
        }

        /// <summary>
        /// 読む向きを変える
        /// </summary>
        public void ChangeDirection()
        {
            isLeftDirection = !isLeftDirection;
            OnUpdate?.Invoke(isLeftDirection);
        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        public void OnClickClose()
        {
            // OnClose runs before Close starts, ahead of AfterCloseAnimationCallback.
            OnClose?.Invoke();
            Close();
        }

        private void Turn(bool next)
        {
            if (next)
            {
                NextAction?.Invoke();
            }
            else
            {
                PrevAction?.Invoke();
            }
        }
    }
}
