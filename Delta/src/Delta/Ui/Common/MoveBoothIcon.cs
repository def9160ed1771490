/*
 * Holds the inspector references for one booth-list icon: the name text, the callback component,
 * the icon image, the Unity button, and sprite entries with an id and text color. LocalizeTexts is
 * its only method; it applies the localized labels, and the public fields are left for callers to
 * read and fill.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using System;
using Delta.Core.Language;

/// <summary>
/// ブース一覧アイコンのクラス
/// </summary>
namespace Delta.Ui.Common
{
    public class MoveBoothIcon : MonoBehaviour
    {
        /// <summary>
        /// ブース名Textコンポーネント
        /// </summary>
        [Header("ブース名テキスト")]
        public Text boothText;

        /// <summary>
        /// ボタンコールバッククラス
        /// </summary>
        [Header("ボタンのコールバック用クラス")]
        public UiColliderCallbacker bottonCool;

        /// <summary>
        /// アイコン画像
        /// </summary>
        [Header("アイコン画像")]
        public Image iconImage;
        [Header("ボタン")]
        public Button button;

        /// <summary>
        /// MAX_ follows the two states and equals their count, 2.
        /// </summary>
        [System.Serializable]
        public enum SPRITE_TYPE
        {
            BTN_ENABLE, // ブースボタン有効時_Sprite
            BTN_DISABLE, // ブースボタン無効時_Sprite
            MAX_
        };

        /// <summary>
        /// In new entries, id starts as an empty string and textColor as gray.
        /// </summary>
        [System.Serializable]
        public class SPRITE_INFO
        {
            /// <summary>
            /// ブース画像
            /// </summary>
            public Sprite image;
            /// <summary>
            /// ブースID
            /// </summary>
            public string id = String.Empty;

            public Color textColor = Color.gray;
        }

        [SerializeField]
        public SPRITE_INFO[] sprInfo;

        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHICON))]
        private Text[] localizeTexts;

        /// <summary>
        /// Passes the labels together with the TEXT_UI_MOVEBOOTHICON enum names, whose order
        /// matches the array's named slots.
        /// </summary>
        public void LocalizeTexts()
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHICON)));
        }
    }
}
