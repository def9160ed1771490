/*
 * Draws one pose entry: localized labels, the entry's name, whether its button can be pressed, and
 * an icon loaded from an asset bundle. While the avatar is on a chair, entries not marked usable
 * on a chair are disabled; otherwise the entry's isUsable flag decides. A tap only forwards to the
 * entry's ClickEvent, which the view relays outward.
 */
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using NORMEREL.ReuseScroll;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui
{
    public class PoseScrollCell : GridScrollCell<PoseScrollData>
    {
        [SerializeField]
        private Common.UiColliderCallbacker mCollider;

        [SerializeField]
        private Image mIcon;

        [SerializeField]
        private TextUILocalizer mName;

        [SerializeField]
        [Core.Utility.EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POSEICON))] private Text[] localizeTexts;

        // ポーズ読み込み済みリソース
        private string mLoadedResource = string.Empty;

        private Coroutine mDoCoroutine;

        override public void UpdateData(int _index, PoseScrollData _data)
        {
            Core.Utility.Singleton<LocalizeTextManager>.Instance.SetUITexts(transform, localizeTexts, Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POSEICON)));

            base.UpdateData(_index, _data);

            EmoteData table = mData.mMaster;

            mCollider.Initialize();
            mCollider.ButtonAction = OnIconClick;

            // テキスト
            this.mName.SetText(Localizer.Type.Master, data.mMaster.Name);

            // 椅子のポーズならば
            if (mCollider.ColliderButton != null)
            {
                // The chair check takes priority: a non-chair entry is disabled while sitting even
                // if isUsable is true.
                if (MoveManager.Instance.OnChair && !data.mMaster.isOnChair)
                {
                    mCollider.ColliderButton.interactable = false;
                }
                else
                {
                    mCollider.ColliderButton.interactable = data.mMaster.isUsable;
                }
            }

            // Skips entries with no icon name and entries whose icon name equals mLoadedResource.
            if (mLoadedResource != table.IconName && !string.IsNullOrEmpty(table.IconName))
            {
                // An entry with exactly this icon name returns here, and no icon load is started
                // for it.
                if (table.IconName == "karisamune")
                {
                    return;
                }

                var bundleName = "emote/" + table.AssetBundleName;
                // The bundle loads asynchronously, and data.mMaster is read when the callback
                // runs, not when the load starts; every asset whose key contains the icon name is
                // assigned, so with several matches the last one enumerated stays.
                AssetBundleManager.Instance.StartLoadAssetBundlePackage(bundleName, (objDic) =>
                {
                    foreach (var item in objDic)
                    {
                        if (item.Key.Contains(data.mMaster.IconName))
                        {
                            // The cast throws if the matched asset is not a Sprite.
                            mIcon.sprite = (Sprite)item.Value;
                        }
                    }
                }, isImmediatelyUnload: true, unloadAllLoadedObjects: false);
            }
        }

        public void OnIconClick(Common.UiColliderBase _ui)
        {
            mData.ClickEvent?.Invoke(mIndex, mData);
        }
    }
}
