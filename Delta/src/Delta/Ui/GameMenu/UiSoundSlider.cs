/*
 * Holds one option slider, its value text and which volume it controls. GetAudioType turns that
 * kind into the AudioType used for the mixer, and the microphone sensitivity slider is the one
 * listed kind left outside the mixer.
 */
using Delta.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// オプションの音量スライダー。スライダーと値の表示と、どの音量かを持つ
    /// </summary>
    public class UiSoundSlider : MonoBehaviour
    {
        /// <summary>スライダーの種類</summary>
        public enum SoundSliderType
        {
            /// <summary>
            /// Adding a slider kind needs a case in GetAudioType, or it maps to AudioType.Unknown.
            /// </summary>
            MASTER,
            APP,
            WORLD,
            SE,
            VOICE,
            MIC_SENSITIVE,
        }

        [SerializeField]
        private SoundSliderType sliderType = SoundSliderType.MASTER;

        [SerializeField]
        private Slider soundSlider = null;

        [SerializeField]
        private Text soundText = null;

        /// <summary>スライダーの種類</summary>
        public SoundSliderType SliderType { get { return sliderType; } }

        /// <summary>スライダー(値は 0～1)</summary>
        public Slider SoundSlider { get { return soundSlider; } }

        /// <summary>値の表示(0～100)</summary>
        public Text SoundText { get { return soundText; } }

        /// <summary>
        /// スライダーの種類の音の種類。マイク感度はミキサーの音ではないので Unknown
        /// </summary>
        public static AudioType GetAudioType(SoundSliderType type)
        {
            switch (type)
            {
                case SoundSliderType.MASTER:
                    return AudioType.MASTER;
                case SoundSliderType.APP:
                    return AudioType.APP;
                case SoundSliderType.WORLD:
                    return AudioType.WORLD;
                case SoundSliderType.SE:
                    return AudioType.SE;
                case SoundSliderType.VOICE:
                    return AudioType.VOICE;
                // Reached by MIC_SENSITIVE and by any value outside the listed members, such as an
                // int cast into the enum. Callers get Unknown rather than an exception.
                default:
                    return AudioType.Unknown;
            }
        }
    }
}
