/*
 * Shows text messages one at a time in a single Text, each for its own number of seconds. Show
 * appends to a list and displays at once only when the list was empty, so the front of the list is
 * the message on screen. Update counts remaining down and, at zero, drops the front and lets Next
 * display the following message or hide the Text. Both Clear methods go through Next too, which
 * keeps the list and the screen in step.
 */
using System.Collections.Generic;
using Delta.Core.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    /// <summary>
    /// 画面に一定時間だけ出す短いメッセージ(トースト)。頼まれた順に 1 つずつ出す
    /// </summary>
    public class ToastMessageManager : SingletonMonoBehaviour<ToastMessageManager>
    {
        /// <summary>描画順(ほかの UI より前)</summary>
        private const int sortingOrder = 900;

        private class Message
        {
            /// <summary>
            /// Ids come from a pre-incremented counter, so the first is 1 and 0 is never handed
            /// out.
            /// </summary>
            public long id;
            public string text;
            public float seconds;
        }

        [SerializeField]
        private Text messageText = null;

        private readonly List<Message> messages = new List<Message>();
        private long lastId;

        /// <summary>いま出しているメッセージの残り時間</summary>
        private float remaining;

        /// <summary>
        /// トーストを出す場所を作り、シーンを読み込んでも残るようにする
        /// </summary>
        public static void Setup()
        {
            DontDestroyOnLoad(Instance.gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            // A Text set in the inspector is used as is; one is built only when none is set.
            if (messageText == null)
            {
                messageText = CreateText();
            }
            // Hidden until Display runs, so nothing shows before the first Show.
            messageText.gameObject.SetActive(false);
        }

        private Text CreateText()
        {
            var canvas = gameObject.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<Canvas>();
            }
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;

            var obj = new GameObject("Message", typeof(RectTransform));
            obj.transform.SetParent(transform, false);
            var rect = obj.GetComponent<RectTransform>();
            // Full width and the bottom fifth of the screen, with zero offsets so the text box
            // fills exactly that band.
            rect.anchorMin = new Vector2(0f, 0f);
            rect.anchorMax = new Vector2(1f, 0.2f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            var text = obj.AddComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            return text;
        }

        /// <summary>
        /// メッセージを seconds 秒出す。前のメッセージがあれば、その後に出す。戻り値は Clear に渡す番号
        /// </summary>
        public long Show(string text, float seconds)
        {
            var message = new Message { id = ++lastId, text = text, seconds = seconds };
            messages.Add(message);
            // Count 1 means nothing was on screen, so the new message shows now; otherwise it
            // waits. Example: Show("a", 2) then Show("b", 3) shows a for 2 seconds, then b for 3.
            if (messages.Count == 1)
            {
                Display(message);
            }
            return message.id;
        }

        /// <summary>
        /// id のメッセージを消す(出している途中なら次のメッセージに進む)
        /// </summary>
        public void Clear(long id)
        {
            int index = messages.FindIndex(m => m.id == id);
            if (index < 0)
            {
                return;
            }
            messages.RemoveAt(index);
            // Index 0 is the message on screen, so removing it must advance; a queued one is just
            // dropped and the current toast keeps its time.
            if (index == 0)
            {
                Next();
            }
        }

        /// <summary>
        /// すべてのメッセージを消す
        /// </summary>
        public void Clear()
        {
            messages.Clear();
            Next();
        }

        private void Update()
        {
            // With nothing queued, remaining is left alone; the next Display overwrites it.
            if (messages.Count == 0)
            {
                return;
            }
            // Scaled frame time, so with Time.timeScale at zero a toast stays until cleared. A
            // message of zero or fewer seconds goes on the first Update after it shows.
            remaining -= Time.deltaTime;
            if (remaining <= 0f)
            {
                messages.RemoveAt(0);
                Next();
            }
        }

        private void Next()
        {
            if (messages.Count > 0)
            {
                Display(messages[0]);
            }
            else
            {
                messageText.gameObject.SetActive(false);
            }
        }

        private void Display(Message message)
        {
            // Each message gets its full time, however late the one before it ended.
            remaining = message.seconds;
            messageText.text = message.text;
            messageText.gameObject.SetActive(true);
        }
    }
}
