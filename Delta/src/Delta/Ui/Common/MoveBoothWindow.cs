/*
 * A container of inspector-assigned parts for the booth list window. It holds the entry prefab,
 * the parent transforms for booth and category entries, the search text and button, both reset
 * buttons, the close button, the no-results notice, and the search, booth list and category
 * panels. The window has no logic of its own: SetElement hands all twelve references to the caller
 * through ref parameters, and LocalizeTexts applies the localized labels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Delta.Core.Utility;
using System;
using Delta.Core.Language;

/// <summary>
/// ブース一覧ウィンドウクラス
/// </summary>
namespace Delta.Ui.Common
{
    public class MoveBoothWindow : PopupBase
    {
        /// <summary>
        /// 使用するブース名Prefab
        /// </summary>
        [Header("使用するブース名Prefab")]
        [SerializeField]
        private GameObject moveBoothIcon;
        /// <summary>
        /// ブース名生成位置
        /// </summary>
        [Header("ブース名生成位置")]
        [SerializeField]
        private Transform content;
        /// <summary>
        /// カテゴリ名生成位置
        /// </summary>
        [Header("カテゴリ名生成位置")]
        [SerializeField]
        private Transform categoryContent;

        /// <summary>
        /// ブース名検索TextID
        /// </summary>
        [Header("ブース検索テキスト")]
        [SerializeField]
        private Text boothSearchText;

        /// <summary>
        /// ブース名検索Button
        /// </summary>
        [Header("ブース検索テキスト")]
        [SerializeField]
        private UiColliderCallbacker searchButton;

        /// <summary>
        /// ブース名リセットButton
        /// </summary>
        [Header("ブース一覧リセットボタン")]
        [SerializeField]
        private UiColliderCallbacker resetButton;

        /// <summary>
        /// カテゴリー名リセットButton
        /// </summary>
        [Header("カテゴリ選択リセットボタン")]
        [SerializeField]
        private UiColliderCallbacker resetButtonCategory;

        /// <summary>
        /// ブース名検索結果無しGameObject
        /// </summary>
        [Header("検索結果無しオブジェクト")]
        [SerializeField]
        private GameObject notice;

        /// <summary>
        /// 閉じる
        /// </summary>
        [Header("閉じるボタン")]
        [SerializeField]
        private UiColliderCallbacker closeButton;

        /// <summary>
        /// 検索ボタン
        /// </summary>
        [Header("検索ボタンオブジェクト")]
        [SerializeField]
        private GameObject searchObj;

        /// <summary>
        /// ブース一覧
        /// </summary>
        [Header("ブース一覧オブジェク")]
        [SerializeField]
        private GameObject boothObj;

        /// <summary>
        /// カテゴリー検索
        /// </summary>
        [Header("カテゴリ検索オブジェクト")]
        [SerializeField]
        private GameObject categoryObj;

        /// <summary>
        /// The named slots follow TEXT_UI_MOVEBOOTHWINDOW, the same enum PointWindow uses for its
        /// labels.
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW))]
        private Text[] localizeTexts;

        /// <summary>
        /// The labels are passed together with the enum names, in the same order as the array's
        /// slots.
        /// </summary>
        public void LocalizeTexts()
        {
            LocalizeTextManager.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_MOVEBOOTHWINDOW)));
        }

        /// <summary>
        /// Each ref argument is overwritten with this window's serialized reference, whatever the
        /// caller passed in. Because the parameters are ref, not out, the caller must initialize
        /// its variables before the call, even though their old values are discarded. Fields left
        /// empty in the inspector are passed back as they are.
        /// </summary>
        public void SetElement(ref GameObject moveboothicon_, ref Transform content_, ref Transform categoryContent_, ref Text boothsearchtext_, ref UiColliderCallbacker searchbutton_,ref UiColliderCallbacker resetButton_,
            ref GameObject notice_, ref UiColliderCallbacker closeButton_, ref GameObject searchObj_, ref GameObject boothObj_, ref GameObject categoryObj_,ref UiColliderCallbacker resetButtonCategory_)
        {
            moveboothicon_ = moveBoothIcon;
            content_ = content;
            categoryContent_ = categoryContent;
            boothsearchtext_ = boothSearchText;
            searchbutton_ = searchButton;
            resetButton_ = resetButton;
            notice_ = notice;
            closeButton_ = closeButton;
            searchObj_ = searchObj;
            boothObj_ = boothObj;
            categoryObj_ = categoryObj;
            resetButtonCategory_ = resetButtonCategory;
        }
    }
}
