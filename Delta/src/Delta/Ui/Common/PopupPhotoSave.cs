/*
 * Shows a captured photo in a save popup. Start localizes the labels, initializes each button and
 * hides the stamp button, while SetImage and PhotoImage set and read the displayed texture.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Core.Language;

namespace Delta.Ui.Common
{
    public class PopupPhotoSave : PopupBase
    {
        [SerializeField] private UiColliderBase[] buttons;
        [SerializeField] private GameObject shareVRoidButton;
        [SerializeField] private GameObject stampButton;
        [SerializeField] private RawImage photoImage;

        [SerializeField, EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSAVEPOPUP))]
        private Text[] localizeTexts;

        /// <summary>
        /// Uses an as-cast, so it is null when no texture is set or when the texture is not a
        /// Texture2D.
        /// </summary>
        public Texture2D PhotoImage => photoImage.texture as Texture2D;

        private void Start()
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_PHOTOSAVEPOPUP)));

            foreach (var button in buttons)
            {
                button.Initialize();
            }

            //ステッカーとシェアボタンはアクティブのものを走査して行なっているので
            //ここでステッカーボタンを非アクティブにします。シェアボタンは見た目で管理しているので非アクティブにしません
            stampButton.SetActive(false);
        }

        /// <summary>
        /// Shown as given; PhotoImage returns this same texture.
        /// </summary>
        public void SetImage(Texture2D image)
        {
            photoImage.texture = image;
        }
    }
}
