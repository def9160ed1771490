/*
 * Draws one filter entry in the grid: localized labels, the entry's name, and a frame showing
 * whether it is the filter currently selected in the main menu. A tap forwards to the entry's
 * ClickEvent, then lights this cell's frame and writes its ID as the menu's selected filter.
 */
using Delta.Core.Language;
using NORMEREL.ReuseScroll;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui
{
    public class FilterScrollCell : GridScrollCell<FilterScrollData>
    {
        [SerializeField]
        private Common.UiColliderCallbacker mCollider;

        [SerializeField]
        private Image mIcon;

        [SerializeField]
        private TextUILocalizer mName;
        
        [SerializeField]
        private GameObject mframe;

        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_FILTERICON))] private Text[] localizeTexts;
        
        public bool IsFrameActive
        {
            get { return mframe.gameObject.activeSelf; }
            set { mframe.gameObject.SetActive(value); }
        }

        override public void UpdateData(int _index, FilterScrollData _data)
        {
            Core.Utility.Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_FILTERICON)));

            base.UpdateData(_index, _data);
            var table = mData.mMaster;

            // 選択表示
            this.IsFrameActive = GameMenu.MainMenu.Instance.Filter.selectFilter == _data.mMaster.ID;

            mCollider.Initialize();
            // Reassigned after Initialize on each update so the collider calls this cell's
            // handler.
            mCollider.ButtonAction = OnIconClick;

            // テキスト
            this.mName.SetText(Localizer.Type.Master, data.mMaster.Name);
        }

        public void OnIconClick(Common.UiColliderBase _ui)
        {
            // Runs before the selection is written; the view's handler turns every frame off, and
            // this cell's frame is switched back on right after.
            mData.ClickEvent?.Invoke(mIndex, mData);

            IsFrameActive = true;
            GameMenu.MainMenu.Instance.Filter.selectFilter = mData.mMaster.ID;
        }
    }
}
