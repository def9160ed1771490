/*
 * Makes a Button's onClick the one path for mouse clicks and pointer presses alike: Awake adds
 * OnClicked, which runs the Callback handlers and then ButtonAction, and ButtonAction_play invokes
 * onClick. Callback only combines handlers, ClearCallback drops them, and AllClearAction empties
 * the runtime listeners and adds OnClicked back.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// Button 付きの当たり判定。ボタンのクリックで Callback に代入した処理と ButtonAction を実行する。
    /// Callback は代入するたびに足され、ClearCallback で外れる。ポインタで押されたときはボタンの
    /// クリックと同じ処理をする
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class UiColliderCallbacker : UiColliderBase
    {
        private Button colliderButton;
        private UnityAction callbacks;

        /// <summary>ボタン</summary>
        public Button ColliderButton
        {
            get
            {
                // Cached on first use; RequireComponent keeps a Button on the object.
                if (colliderButton == null)
                {
                    colliderButton = GetComponent<Button>();
                }
                return colliderButton;
            }
        }

        /// <summary>押されたときの処理を足す(代入するたびに増える)</summary>
        public UnityAction Callback
        {
            set
            {
                // Handlers combine, so setting the same one twice makes it run twice per click.
                callbacks += value;
            }
        }

        /// <summary>ボタンの子の Text の文字列を設定する</summary>
        public string SetText
        {
            set
            {
                Text text = GetComponentInChildren<Text>(true);
                if (text)
                {
                    text.text = value;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Added once per component, so OnClicked runs once per click however many callbacks
            // are set.
            ColliderButton.onClick.AddListener(OnClicked);
        }

        private void OnClicked()
        {
            // Callbacks run before ButtonAction.
            callbacks?.Invoke();
            ButtonAction?.Invoke(this);
        }

        /// <summary>
        /// Callback で足した処理を外す
        /// </summary>
        public void ClearCallback()
        {
            callbacks = null;
        }

        /// <summary>
        /// Callback の処理も、ボタンに付いている他の処理もすべて外す
        /// </summary>
        public void AllClearAction()
        {
            callbacks = null;
            ButtonAction = null;
            // RemoveAllListeners leaves listeners set up in the inspector; adding OnClicked back
            // keeps Callback and ButtonAction working afterwards.
            ColliderButton.onClick.RemoveAllListeners();
            ColliderButton.onClick.AddListener(OnClicked);
        }

        public override void ButtonAction_play(Transform t = null)
        {
            // onClick.Invoke does not check interactable, so this check keeps a disabled button
            // from reacting to the pointer.
            if (ColliderButton.interactable)
            {
                ColliderButton.onClick.Invoke();
            }
        }

        /// <summary>
        /// 選択中の見た目を切り替える(SwitchButtonEnabled と同じ。押せるかどうかは変えない)
        /// </summary>
        public void SetButtonEnabled(bool enabled)
        {
            SwitchButtonEnabled(enabled);
        }

        /// <summary>
        /// 選択中の見た目を切り替える
        /// </summary>
        public void SwitchButtonEnabled(bool enabled)
        {
            SwitchLook(ColliderButton, enabled);
        }

        /// <summary>
        /// ボタンの Animator を選択中(Selected)か通常(Normal)の見た目にする
        /// </summary>
        internal static void SwitchLook(Button button, bool selected)
        {
            if (button == null || button.animator == null)
            {
                return;
            }
            // Fires the button's own selected or normal trigger; a button without an Animator is
            // left as is.
            button.animator.SetTrigger(selected ? button.animationTriggers.selectedTrigger : button.animationTriggers.normalTrigger);
        }
    }
}
