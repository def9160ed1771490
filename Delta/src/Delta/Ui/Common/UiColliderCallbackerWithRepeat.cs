/*
 * Adds press-and-hold repeats to UiColliderCallbacker, for mouse or touch through the pointer
 * handlers and for the VR pointer through pointerdown then play. A press records when the first
 * repeat is due, and Update fires onLongPress at each due time until release or exit.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 押し続けると onLongPress を繰り返す UiColliderCallbacker。
    /// 押してから repeatDelay 秒後に始まり、repeatInterval 秒ごとに呼ぶ
    /// </summary>
    public class UiColliderCallbackerWithRepeat : UiColliderCallbacker, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        private float repeatDelay = 0.5f;

        [SerializeField]
        private float repeatInterval = 0.1f;

        /// <summary>押し続けている間に繰り返す処理</summary>
        public Action onLongPress;

        private bool isPressed;
        private float nextRepeatTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            PressStart();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressed = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPressed = false;
        }

        /// <summary>
        /// VR のポインタで押し下げられたとき
        /// </summary>
        public override void ButtonAction_pointerdown()
        {
            PressStart();
        }

        /// <summary>
        /// VR のポインタで離されたとき(押した後の処理)
        /// </summary>
        public override void ButtonAction_play(Transform t = null)
        {
            // Stops repeating before the click runs through the base onClick path.
            isPressed = false;
            base.ButtonAction_play(t);
        }

        private void PressStart()
        {
            if (!ColliderButton.interactable)
            {
                return;
            }
            isPressed = true;
            // Unscaled time keeps repeats going while Time.timeScale is zero.
            nextRepeatTime = Time.unscaledTime + repeatDelay;
        }

        private void Update()
        {
            if (!isPressed || Time.unscaledTime < nextRepeatTime)
            {
                return;
            }
            // Example: a press at 10.0 with the defaults repeats at about 10.5, 10.6, 10.7; the
            // next time counts from this frame, so at most one call per frame.
            nextRepeatTime = Time.unscaledTime + repeatInterval;
            onLongPress?.Invoke();
        }
    }
}
