/*
 * Shows an inventory item's icon, looked up in the item master by id, and passes the id to a
 * callback when tapped. The icon loads asynchronously from an asset bundle, so SetInfo first hides
 * the image and records the icon name it expects.
 */
using System;
using UnityEngine;
using Delta.Ui.Common;
using UnityEngine.UI;
using Delta.Core.Utility;
using Delta.Network.Master;
using Delta.Core.Asset_Bundle;
using Delta.Core;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// アイテムTipノード
    /// </summary>
    public class NodeItemTip : NodeBase
    {
        #region inspector
        /// <summary> アイコン画像</summary>
        [SerializeField]
        private Image iconImage;

        /// <summary> 個数表示UI </summary>
        [SerializeField]
        private Text countText;

        [SerializeField]
        private UiColliderNode uiCollider;
        #endregion inspector


        #region local const param
        private int id;
        private string iconName;
        private Action<int> selectFunc;
        #endregion local const param

        public void SetInfo(int id, Action<int> selectAction)
        {
            this.id = id;
            this.selectFunc = selectAction;
            var item = Singleton<InventoryMasterManager>.Instance.GetItemMaster(id);
            // Hides the previous item's icon while the new one loads.
            SetIcon(null);
            this.iconName = item.iconName;
            // The bundle is requested under the lowercased name, while SetIcon compares against
            // the name as stored.
            SingletonMonoBehaviour<AssetBundleManager>.Instance.StartLoadAssetBundle<Sprite>(this.iconName.ToLower(), SetIcon);
            this.uiCollider.Initialize();
        }

        /// <summary>
        /// Load callback: a null sprite leaves the image hidden, and a sprite whose name differs
        /// from the current iconName is ignored, so a load started by an earlier SetInfo cannot
        /// replace a newer item's icon.
        /// </summary>
        private void SetIcon(Sprite sprite)
        {
            this.iconImage.enabled = sprite != null;
            if (!this.iconImage.enabled)
                return;
            if (!sprite.name.Equals(this.iconName))
                return;
            this.iconImage.sprite = sprite;
        }

        public override void OnClickNode()
        {
            if (this.selectFunc != null)
            {
                this.selectFunc(this.id);
            }
        }
    }
}
