using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.World
{
    /// <summary>
    /// Chat bubble above an avatar. The bubble is drawn only while it has text (showFlag) and
    /// the avatar is displayed (SetDisplay). A bubble of the local player's own log counts its
    /// showTimer down in the input and hides when it runs out.
    /// </summary>
    public class TextChatText : MonoBehaviour
    {
        [SerializeField] private GameObject bubble;
        [SerializeField] private Text text;
        /// <summary>
        /// Callout shapes; the callout number picks one.
        /// </summary>
        [SerializeField] private GameObject[] callouts = new GameObject[0];

        /// <summary>テキスト表示中</summary>
        public bool showFlag { get; private set; }
        /// <summary>他のプレイヤーのテキスト</summary>
        public bool _otherFlag { get; private set; }
        /// <summary>残り表示時間(秒)</summary>
        public float showTimer { get; set; }

        private bool display_ = true;

        public void ShowText(string message, int callout, bool isOther = true, float time = 0f)
        {
            if (text != null)
            {
                text.text = message;
            }
            for (int i = 0; i < callouts.Length; i++)
            {
                callouts[i].SetActive(i == callout);
            }
            showFlag = true;
            _otherFlag = isOther;
            showTimer = time;
            UpdateBubble();
        }

        public void HideText()
        {
            showFlag = false;
            UpdateBubble();
        }

        public bool GetDisplay()
        {
            return display_;
        }

        public void SetDisplay(bool display)
        {
            display_ = display;
            UpdateBubble();
        }

        private void UpdateBubble()
        {
            if (bubble != null)
            {
                bubble.SetActive(showFlag && display_);
            }
        }
    }
}
