/*
 * Draws one purchase history item and handles its selection. Each update works out the selection
 * frame from the menu's selected SortNo. When the item is age-restricted and the current world
 * lacks the adult-area flag, it hides the item behind a mask, then requests the item's cover
 * image. A tap toggles selection: a different item stores its SortNo and Adult flag in the menu,
 * tapping the selected item sets the value to -1, and the entry's ClickEvent then lets the view
 * redraw the frames.
 */
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Device;
using IwSdk.Component.Gimmick.World;
using IwSdk.Common.Constant;
using NORMEREL.ReuseScroll;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Delta.Ui
{
    public class PurchaseHistoryScrollCell : GridScrollCell<PurchaseHistoryScrollData>
    {
        [SerializeField]
        private Common.UiColliderCallbacker mCollider;

        [SerializeField]
        private Image mIcon;

        [SerializeField]
        private GameObject mframe;

        public GameObject Mask;
        /// <summary>
        /// World attribute flag, read again on every update.
        /// </summary>
        private bool adultArea;

        public void Start()
        {
        }

        // 選択されているのかの有無
        public bool IsFrameActive
        {
            get { return mframe.gameObject.activeSelf; }
            set { mframe.gameObject.SetActive(value); }
        }

        override public void UpdateData(int _index, PurchaseHistoryScrollData _data)
        {
            base.UpdateData(_index, _data);

            PurchaseHistoryData table = mData.mMaster;

            // 選択表示
            this.IsFrameActive = GameMenu.MainMenu.Instance.purchaseHistory.selectItem == _data.mMaster.SortNo;

            mCollider.Initialize();

            var world = IW_World.GetWorld();
            // 上護エリアかどうかを確認
            adultArea = world.GetAttributeFlag(IW_WorldAttributeFlag.ADULT_AREA_OPERATION);

            // 年齢制限がされていてかつ上護外であれば
            var isRestirct = table.Adult && !adultArea;

            Mask.SetActive(isRestirct);
            // A restricted item gets no action, a disabled Button and the mask, so it cannot be
            // chosen through this collider.
            mCollider.ButtonAction = isRestirct ? null : OnIconClick;
            mCollider.gameObject.GetComponent<Button>().enabled = !isRestirct;

            // 画像取得
            Pike_PickupBookScript.GetCoverImage(table.item_image_id, (texture) =>
            {
                if (texture != null)
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    mIcon.sprite = sprite;
                    mIcon.type = Image.Type.Simple;
                    mIcon.preserveAspect = true;
                }
            });
        }

        public void OnIconClick(Common.UiColliderBase _ui)
        {
            // Tapping an item that is not selected selects it; tapping the selected one clears the
            // selection.
            if (GameMenu.MainMenu.Instance.purchaseHistory.selectItem != mData.mMaster.SortNo)
            {
                IsFrameActive = true;
                GameMenu.MainMenu.Instance.purchaseHistory.selectItem = mData.mMaster.SortNo;
                GameMenu.MainMenu.Instance.purchaseHistory.isAdultSelectItem = mData.mMaster.Adult;
            }
            else
            {
                GameMenu.MainMenu.Instance.purchaseHistory.selectItem = -1;
                GameMenu.MainMenu.Instance.purchaseHistory.isAdultSelectItem = false;
            }
            // Runs after the menu state changes, so the view's ItemActiveSelect reads the new
            // selection.
            mData.ClickEvent?.Invoke(mIndex, mData);
        }
    }
}
