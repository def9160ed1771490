using System;
using System.Collections;
using UnityEngine;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ポップアップのベース
    /// PopupManager.OpenPopup runs Init, EnterAction and then afterOpenAnimationCallback; Close runs LeaveAction, removes the
    /// popup from the manager, destroys it, and then calls the close callbacks.
    /// </summary>
    public class PopupBase : PageBase
    {
        /// <summary>開くアニメーションの後に呼ぶ処理</summary>
        protected Action afterOpenAnimationCallback;

        /// <summary>閉じるアニメーションの後に呼ぶ処理</summary>
        protected Action afterCloseAnimationCallback;

        /// <summary>開閉でアニメーションを再生するか</summary>
        protected bool isAnimation = true;

        /// <summary>OpenPopup で生成したオブジェクト(ポップアップはその子の場合がある)</summary>
        private GameObject rootObject;

        private bool isClosing;

        /// <summary>
        /// PopupManager から開く
        /// </summary>
        internal void Open(GameObject root, bool animation)
        {
            rootObject = root;
            isAnimation = animation;
            StartCoroutine(OpenRoutine());
        }

        private IEnumerator OpenRoutine()
        {
            yield return Init();
            PopupManager manager = PopupManager.HasInstance ? PopupManager.Instance : null;
            manager?.BeginAnimation();
            yield return EnterAction();
            manager?.EndAnimation();
            // Callers set the callback after OpenPopup returns (in their Initialize): an open takes a frame at least.
            yield return null;
            afterOpenAnimationCallback?.Invoke();
        }

        /// <summary>
        /// 開く前の初期化
        /// </summary>
        protected virtual IEnumerator Init()
        {
            yield break;
        }

        /// <summary>
        /// 開くときの処理。アニメーションありなら Animator の "in" を再生する
        /// </summary>
        protected virtual IEnumerator EnterAction()
        {
            yield return PlayAnimation("in");
        }

        /// <summary>
        /// 閉じるときの処理。アニメーションありなら Animator の "out" を再生する
        /// </summary>
        protected virtual IEnumerator LeaveAction()
        {
            yield return PlayAnimation("out");
        }

        private IEnumerator PlayAnimation(string trigger)
        {
            StartAnimation(trigger);
            yield return CheckAnimationEnd();
        }

        /// <summary>
        /// 閉じるアニメーション("out")を始める。終わりは CheckAnimationEnd で待つ
        /// </summary>
        protected void CloseAnimation()
        {
            StartAnimation("out");
        }

        private void StartAnimation(string trigger)
        {
            Animator animator = isAnimation ? GetComponent<Animator>() : null;
            if (animator != null)
            {
                animator.SetTrigger(trigger);
            }
        }

        /// <summary>
        /// 始めたアニメーションが終わるまで待つ(アニメーションなしならすぐ終わる)
        /// </summary>
        protected IEnumerator CheckAnimationEnd()
        {
            Animator animator = isAnimation ? GetComponent<Animator>() : null;
            // An Animator with no controller plays nothing (its state stays at time 0): nothing to wait for.
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                yield break;
            }
            // Waits for the triggered state to start and then to finish.
            yield return null;
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }
        }

        /// <summary>
        /// 閉じる。閉じ終わった後に afterClose、続いて afterCloseAnimationCallback を呼ぶ
        /// </summary>
        public void Close(Action afterClose = null)
        {
            if (isClosing)
            {
                return;
            }
            isClosing = true;

            if (isActiveAndEnabled)
            {
                StartCoroutine(CloseRoutine(afterClose));
            }
            else
            {
                Finish(afterClose);
            }
        }

        private IEnumerator CloseRoutine(Action afterClose)
        {
            PopupManager manager = PopupManager.HasInstance ? PopupManager.Instance : null;
            manager?.BeginAnimation();
            yield return LeaveAction();
            manager?.EndAnimation();
            Finish(afterClose);
        }

        private void Finish(Action afterClose)
        {
            if (PopupManager.HasInstance)
            {
                PopupManager.Instance.Remove(this);
            }
            Destroy(rootObject != null ? rootObject : gameObject);
            afterClose?.Invoke();
            afterCloseAnimationCallback?.Invoke();
        }

        /// <summary>
        /// アニメーションも閉じる処理もせずに破棄する(PopupManager.Clear 用)
        /// </summary>
        internal void DestroyNow()
        {
            isClosing = true;
            Destroy(rootObject != null ? rootObject : gameObject);
        }

        /// <summary>最前面の間、メニューボタンで閉じられないか(OpenPopup の block)</summary>
        internal bool IsBlock { get; set; }

        /// <summary>後ろのマスクを不透明な黒にするか(OpenPopup の isBlackMask)</summary>
        internal bool IsBlackMask { get; set; }

        /// <summary>CloseAllPopup で閉じずに残すか(OpenPopup の isIndependence)</summary>
        internal bool IsIndependence { get; set; }

        /// <summary>表示・非表示の対象のオブジェクト</summary>
        internal GameObject RootObject { get { return rootObject != null ? rootObject : gameObject; } }
    }
}
