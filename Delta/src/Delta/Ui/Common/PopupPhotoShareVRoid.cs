/*
 * Shows a photo-share popup with a caption box and two dropdowns. Start localizes the labels and
 * dropdown options and records each dropdown's starting choice. Update grows the caption area by
 * one step per line break. The two click handlers restore the last recorded choice when the picked
 * option's text is the localized cancel text, and otherwise record the new choice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Core.Language;

namespace Delta.Ui.Common
{
    public class PopupPhotoShareVRoid : PopupBase
    {
        [SerializeField] private UiColliderBase[] buttons;
        [SerializeField] private GameObject shareButton;
        [SerializeField] private RawImage photoImage;

        [SerializeField] public InputField caption;
        [SerializeField] public Dropdown joinEvent;
        [SerializeField] public Dropdown reading;
        [SerializeField] public PhotoShareVRoid photoShare;

        //キャプションのトリミング高さ
        const int CAPTION_HEIGHT = 120;
        /// <summary>
        /// Added to CAPTION_HEIGHT once per line break in the caption; e.g. two line breaks give
        /// 120 + 2 * 46 = 212.
        /// </summary>
        const int CAPTION_MOVESIZE = 46;
        [SerializeField] private LayoutElement captionElement = null;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSHAREVROIDPOPUP))]
        private Text[] localizeTexts;

        public Texture2D PhotoImage => photoImage.texture as Texture2D;

        //ドロップダウンのキャンセル用変数
        private string readingText = "";
        private string eventText = "";
        /// <summary>
        /// Indices that pair with the saved texts above; Start fills all four after localizing.
        /// </summary>
        private int readingValue = 0;
        private int eventValue = 0;

        private void Start()
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSHAREVROIDPOPUP)));

            foreach (var button in buttons)
            {
                button.Initialize();
            }

            //ローカライズ
            var readingKeys = new string[] { "text_ui_custom_popupphotosharevroid_reading_1", "text_ui_custom_popupphotosharevroid_reading_2", "text_ui_custom_popupphotosharevroid_reading_3", "text_ui_custom_popupphotosharevroid_reading_4" };
            var eventKeys = new string[] { "text_ui_custom_popupphotosharevroid_event_1", "text_ui_custom_popupphotosharevroid_event_2" };
            // Option i takes key i, so reading may have at most four options and joinEvent at most
            // two, or the key lookup goes out of range.
            for (int i = 0; i < reading.options.Count; ++i)
            {
                reading.options[i].text = ApplicationLanguage.Instance.Localiz.GetUIText(readingKeys[i]);
            }
            for (int i = 0; i < joinEvent.options.Count; ++i)
            {
                joinEvent.options[i].text = ApplicationLanguage.Instance.Localiz.GetUIText(eventKeys[i]);
            }
            // Recorded after localizing, so the saved texts are the localized ones.
            readingValue = reading.value;
            readingText = reading.options[reading.value].text;
            eventValue = joinEvent.value;
            eventText=joinEvent.options[joinEvent.value].text;
        }
        private void Update()
        {
            //キャプションの行数を取得してキャプションの高さを調整
            int readingCount = caption.text.Length - caption.text.Replace("\n", "").Length;
            captionElement.preferredHeight = CAPTION_HEIGHT + readingCount * CAPTION_MOVESIZE;
        }

        public void SetImage(Texture2D image)
        {
            photoImage.texture = image;
        }

        public void Cancel()
        {
            Close();
        }

        public void ReadingCancelClick()
        {
            // When the chosen option's text equals the cancel text, the saved index is restored
            // and that option's text is rewritten with the saved text; any other pick becomes the
            // new saved choice. E.g. with 1 saved, picking option 3 labeled cancel sets value back
            // to 1.
            if (reading.options[reading.value].text == ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"))
            {
                reading.value = readingValue;
                reading.options[reading.value].text = readingText;
                return;
            }
            readingValue = reading.value;
            readingText = reading.options[reading.value].text;
        }

        public void EventCancelClick()
        {
            // Same undo rule as ReadingCancelClick, applied to the event dropdown.
            if (joinEvent.options[joinEvent.value].text == ApplicationLanguage.Instance.Localiz.GetSystemText("text_system_common_button_cancel"))
            {
                joinEvent.value = eventValue;
                joinEvent.options[joinEvent.value].text = eventText;
                return;
            }
            eventValue = joinEvent.value;
            eventText = joinEvent.options[joinEvent.value].text;
        }
    }
}
