/*
 * Each frame, finds which active child InputField is focused, and reacts to Tab or Enter only
 * while one is.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// ポップアップ内の入力欄のフォーカス: Tab で次の入力欄(Shift+Tab で前)へ移り、
    /// 入力中に Enter を押すと onSubmit をその入力欄で呼ぶ
    /// </summary>
    public class InputFocusController : MonoBehaviour
    {
        private Action<InputField> onSubmit;

        /// <summary>
        /// root に付ける(付いていれば付け直さず、onSubmit を置き換える)
        /// </summary>
        public static InputFocusController Initialize(GameObject root, Action<InputField> onSubmit = null)
        {
            var controller = root.GetComponent<InputFocusController>();
            if (controller == null) controller = root.AddComponent<InputFocusController>();
            controller.onSubmit = onSubmit;
            return controller;
        }

        private void Update()
        {
            // The fields are read again every frame, so fields enabled or disabled after
            // Initialize are picked up; inactive ones are skipped.
            var fields = GetComponentsInChildren<InputField>(false);
            int focused = Array.FindIndex(fields, f => f.isFocused);
            if (focused < 0)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                bool back = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                // Adding Length - 1 steps back one field without going negative: with 3 fields and
                // the first one focused, Shift+Tab gives (0 + 2) % 3 = 2, the last field.
                int next = (focused + (back ? fields.Length - 1 : 1)) % fields.Length;
                fields[next].ActivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.Return))
            {
                // Only the main Return key is checked; keypad Enter is a separate KeyCode.
                onSubmit?.Invoke(fields[focused]);
            }
        }
    }
}
