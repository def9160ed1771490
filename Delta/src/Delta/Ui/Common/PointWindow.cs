/*
 * The inspector-assigned parts of the ranking point pop-up. PointUIManager.Initialize writes to
 * its title, point and total texts, its close button, and its background image with the parent
 * frame. LocalizeTexts applies labels using the same TEXT_UI_MOVEBOOTHWINDOW enum as
 * MoveBoothWindow.
 */
using UnityEngine;
using UnityEngine.UI;
using Delta.Core.Utility;
using System;
using Delta.Core.Language;

namespace Delta.Ui.Common
{
    public class PointWindow : PopupBase
    {
        /// <summary>
        /// Being public already makes these fields serialized; SerializeField adds nothing to that.
        /// </summary>
        [Header("閉じるボタン")]
        [SerializeField]
        public UiColliderCallbacker closeButton;
        [Header("差し替え画像の親フレーム")]
        [SerializeField]
        public GameObject backGroundImageParent;
        [Header("差し替え画像")]
        [SerializeField]
        public Image backGroundImage;
        [Header("ウィンドウ土台画像")]
        [SerializeField]
        public Image baseWindowImage;
        [Header("自分表示欄")]
        [SerializeField]
        public GameObject myselfIcon;
        [Header("タイトル表示")]
        [SerializeField]
        public Text titleText;
        [Header("表示文字列")]
        [SerializeField]
        public Text pointText;
        [Header("総得点文字列")]
        [SerializeField]
        public Text totalText;
        [Header("ランキングアイコン親")]
        [SerializeField]
        public Transform content;
        [Header("ブース一覧オブジェクト")]
        [SerializeField]
        public GameObject boothObj;
        /// <summary>
        /// The named slots follow TEXT_UI_MOVEBOOTHWINDOW, and the array is passed with those enum
        /// names in the same order.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
        private Text[] localizeTexts;

        public void LocalizeTexts()
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW)));
        }
    }
}
