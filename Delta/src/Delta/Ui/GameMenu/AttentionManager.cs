/*
 * Shows short notices in a fixed set of slots. Each slot is a Text whose parent object is shown or
 * hidden. SetText fills a slot and sets an optional display time. While the player is in a room,
 * Update counts those times down, hides expired slots and shows the shared contents object only
 * while some slot is visible. The System slot writes its text through a scrolling component driven
 * by a coroutine, and only one such coroutine runs at a time.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Utility;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 各種注意テキスト管理
    /// </summary>
    public class AttentionManager : SingletonMonoBehaviour<AttentionManager>
    {
        /// <summary>
        /// Each id is cast to an index into nodes, so the inspector array must list the System slot
        /// first and the CountDown slot second.
        /// </summary>
        public enum TextId {
            System,
            CountDown,
        };

        [System.Serializable]
        class Node
        {
            /// <summary>
            /// Seconds left before the slot hides itself. A value of zero or below, such as
            /// SetText's default -1, keeps the slot shown until it is changed elsewhere.
            /// </summary>
            public float timer;
            public Text attentionText;
        }

        [SerializeField] GameObject contents;
        [SerializeField] Node[] nodes;
        [SerializeField] Delta.Utility.TextAutoScroll textSystemAttention;

        Coroutine systemAttentionCoroutine = null;

        void Start()
        {
            this.Clear();
        }

        void Update()
        {
            // Outside a room, or with no RoomInfoManager, timers stop and the contents object is
            // left as it is.
            if (SingletonMonoBehaviour<RoomInfoManager>.HasInstance && SingletonMonoBehaviour<RoomInfoManager>.Instance.IsEnteredRoom)
            {
                int activeObjectCount = 0;
                foreach (Node n in nodes)
                {
                    if (n.attentionText.transform.parent.gameObject.activeSelf)
                    {
                        activeObjectCount++;
                        // A slot set with a timer of 3 seconds hides after about 180 frames at 60
                        // fps. It is still counted in the frame it hides, so contents switches off
                        // one frame later.
                        if (n.timer > 0)
                        {
                            n.timer -= Time.deltaTime;
                            if (n.timer <= 0)
                            {
                                n.attentionText.transform.parent.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                if (activeObjectCount > 0)
                {
                    if (!this.contents.activeSelf)
                    {
                        this.contents.SetActive(true);
                    }
                }
                else
                {
                    if (this.contents.activeSelf)
                    {
                        this.contents.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// クリア
        /// </summary>
        public void Clear()
        {
            // Both checks let Clear run even when the inspector references are unassigned.
            if (nodes != null)
            {
                foreach (Node n in nodes)
                {
                    n.attentionText.transform.parent.gameObject.SetActive(false);
                }
            }
            if (this.contents != null)
            {
                this.contents.SetActive(false);
            }
        }

        /// <summary>
        /// 初期化
        /// ルーム人数上限を受信した後に呼ぶ
        /// </summary>
        public void WorldJoinSetUp(bool reconnect = false)
        {
            // On reconnect, the notices on screen are kept instead of cleared.
            if (reconnect)
            {
                return;
            }

            Clear();
        }

        /// <summary>
        /// テキスト設定
        /// </summary>
        public void SetText(TextId id, string text, float timer = -1)
        {
            int index = (int)id;
            // Ids without a matching node are ignored.
            if ((0 <= index) && (index < nodes.Length))
            {
                Node node = nodes[index];

                // Only space characters are removed for this test, so text that is all spaces
                // takes the hide branch below.
                if (string.IsNullOrEmpty(text.Replace(" ", "")) == false)
                {
                    if (index == (int)TextId.System)
                    {
                        // システムお知らせの場合は一文字ずつ表示する

                        if (systemAttentionCoroutine != null)
                        {
                            // 動いていたらコルーチンを止める
                            StopCoroutine(systemAttentionCoroutine);
                        }
                        // Stopping the earlier coroutine first keeps two scrolls from writing to
                        // the same label.
                        systemAttentionCoroutine = StartCoroutine(textSystemAttention.SetMessage(text));
                    }
                    else
                    {
                        node.attentionText.text = text;
                    }

                    // Each new text restarts the countdown; with the default -1 the slot stays
                    // visible.
                    node.timer = timer;
                    if (node.attentionText.transform.parent.gameObject.activeSelf == false)
                    {
                        node.attentionText.transform.parent.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (index == (int)TextId.System)
                    {
                        // Blank System text is handed to the scroller's stop call instead of being
                        // set directly.
                        textSystemAttention.StopScroll(text);
                    }
                    else
                    {
                        node.attentionText.text = text;
                    }
                    node.timer = 0;
                    node.attentionText.transform.parent.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 有効にするか
        /// </summary>
        public void SetActive(TextId id, bool valve)
        {
            int index = (int)id;
            if ((0 <= index) && (index < nodes.Length))
            {
                Node node = nodes[index];
                // Changes only visibility; the timer is untouched, so a slot shown again with time
                // left keeps counting down.
                if (node.attentionText.transform.parent.gameObject.activeSelf != valve)
                {
                    node.attentionText.transform.parent.gameObject.SetActive(valve);
                }
            }
        }

    }

}
