/*
 * Fills a grid cell from an EmoteData row: UpdateData wires the presses, sets the bookmark mark,
 * the localized name and whether the icon can be pressed, then loads the icon sprite from the
 * emote's asset bundle unless it is already set. Icon presses pass index and data to ClickEvent,
 * bookmark presses to BookmerkEvent.
 */
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Device;
using NORMEREL.ReuseScroll;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui
{
    /// <summary>
    /// Grid cell for one emote: icon and name from its EmoteData row, and a bookmark (+) button.
    /// </summary>
    public class EmoteScrollCell : GridScrollCell<EmoteScrollData>
    {
        [SerializeField]
        private Common.UiColliderCallbacker mCollider;

        [SerializeField]
        private Common.UiColliderCallbacker mBookmark;

        [SerializeField]
        private GameObject mBookmarkMark;

        [SerializeField]
        private Image mIcon;

        [SerializeField]
        private TextUILocalizer mName;

        // エモート読み込み済みリソース
        private string mLoadedResource = string.Empty;

        override public void UpdateData(int _index, EmoteScrollData _data)
        {
            base.UpdateData(_index, _data);

            EmoteData table = mData.mMaster;

            mCollider.Initialize();
            // Assigning with = replaces the handler from an earlier UpdateData, so a refilled cell
            // does not stack handlers; Initialize does work only the first time.
            mCollider.ButtonAction = OnIconClick;
            if (mBookmark != null)
            {
                mBookmark.Initialize();
                mBookmark.ButtonAction = OnBookmarkClick;
            }
            if (mBookmarkMark != null)
            {
                mBookmarkMark.SetActive(mData.mIsBookmark);
            }

            // テキスト
            this.mName.SetText(Localizer.Type.Master, table.Name);

            // While seated, emotes that cannot be used on a chair are disabled. Otherwise the
            // row's isUsable flag decides.
            if (mCollider.ColliderButton != null)
            {
                // Example: seated with isOnChair false disables the icon whatever isUsable says;
                // not seated, isUsable alone decides.
                if (MoveManager.Instance.OnChair && !table.isOnChair)
                {
                    mCollider.ColliderButton.interactable = false;
                }
                else
                {
                    mCollider.ColliderButton.interactable = table.isUsable;
                }
            }

            // Skips the load when this icon is already set; an empty icon name skips it and the
            // previous sprite stays.
            if (mLoadedResource != table.IconName && !string.IsNullOrEmpty(table.IconName))
            {
                var bundleName = "emote/" + table.AssetBundleName;
                var iconName = table.IconName;
                AssetBundleManager.Instance.StartLoadAssetBundlePackage(bundleName, (objDic) =>
                {
                    foreach (var item in objDic)
                    {
                        // Matched by substring, so a key that merely contains the name also
                        // matches, and with several matches the last assigned wins.
                        if (item.Key.Contains(iconName))
                        {
                            mIcon.sprite = (Sprite)item.Value;
                            // Recorded only on a match, so a load that finds nothing is tried
                            // again on the next UpdateData.
                            mLoadedResource = iconName;
                        }
                    }
                }, isImmediatelyUnload: true, unloadAllLoadedObjects: false);
            }
        }

        public void OnIconClick(Common.UiColliderBase _ui)
        {
            mData.ClickEvent?.Invoke(mIndex, mData);
        }

        /// <summary>
        /// The view flips mIsBookmark when it accepts the change; the mark shows the result.
        /// </summary>
        public void OnBookmarkClick(Common.UiColliderBase _ui)
        {
            mData.BookmerkEvent?.Invoke(mIndex, mData);
            // Runs after the handler, so the mark shows the state the handler left.
            if (mBookmarkMark != null)
            {
                mBookmarkMark.SetActive(mData.mIsBookmark);
            }
        }
    }
}
