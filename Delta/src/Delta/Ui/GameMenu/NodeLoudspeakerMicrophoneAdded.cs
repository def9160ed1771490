/*
 * Shows one loudspeaker microphone slot in one of three frames: empty, held by another character,
 * or held by the user. SetFrame stores the mic index and character and shows only the text whose
 * array index equals the frame value. It also shows the release button for Other and Self. Start
 * wires that button to OnClickRelease, which asks LoudSpeakerVoiceChatManager to put the mic at
 * the stored index with the loudspeaker-area flag inverted.
 */
using Delta.Core.Utility;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;
namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 拡声器ノード
    /// </summary>
    public class NodeLoudspeakerMicrophoneAdded : MonoBehaviour
    {
        /// <summary> フレーム </summary>
        public enum FrameType
        {
            /// <summary>
            /// Values double as indices into texts, so their order must match the inspector array.
            /// </summary>
            None = 0,
            Other,
            Self,
        }

        [SerializeField]
        [EnumNamedArray(typeof(FrameType))]
        private Text[] texts;

        [SerializeField]
        private UiColliderCallbacker callbacker;

        /// <summary> フレーム </summary>
        private FrameType frameType_ = FrameType.None;
        public FrameType frameType { get { return frameType_; } }

        /// <summary>
        /// -1 when no mic index was passed to SetFrame.
        /// </summary>
        private int micIndex_ = -1;
        public int micIndex { get { return micIndex_; } }

        private string character_uuid_ = "";
        public string character_uuid { get { return character_uuid_; } }

        private string character_name_ = "";
        public string character_name { get { return character_name_; } }

        private void Awake()
        {
            
        }

        private void Start()
        {
            // The button only becomes active after SetFrame, but it is wired here once.
            callbacker.Callback = this.OnClickRelease;
        }


        private void Update()
        {
        }

        public void SetFrame(
            FrameType frameType,
            int micIndex = -1,
            string character_uuid = "",
            string character_name = ""
            )
        {
            this.frameType_ = frameType;
            this.micIndex_ = micIndex;
            this.character_uuid_ = character_uuid;
            this.character_name_ = character_name;

            for (int i = 0; i < this.texts.Length; i++)
            {
                // Activates the parent of the text whose index equals the frame, e.g. Other (1)
                // shows only texts[1]'s parent and hides the None and Self ones.
                this.texts[i].transform.parent.gameObject.SetActive(i == (int)frameType);
            }

            switch (this.frameType_)
            {
                case FrameType.None:
                    callbacker.gameObject.SetActive(false);
                    break;
                case FrameType.Other:
                    // Only Other writes a name; Self keeps whatever text its label already has.
                    this.texts[(int)this.frameType_].text = string.Format("{0}",character_name);
                    callbacker.gameObject.SetActive(true);
                    break;
                case FrameType.Self:
                    callbacker.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// 拡声器解放.
        /// </summary>
        private void OnClickRelease()
        {
            // The flag is read at click time and inverted, e.g. if the area is currently enabled,
            // PutMic receives false.
            bool currentFlg = LoudSpeakerVoiceChatManager.Instance.IsEnabledLoudspeakerArea;
            LoudSpeakerVoiceChatManager.Instance.PutMic(this.micIndex_, !currentFlg);
        }
    }
}
