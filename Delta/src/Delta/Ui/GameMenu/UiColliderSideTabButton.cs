/*
 * Side tab button that carries its tab type and icon; Mask switches the overlay that darkens an
 * unselected tab.
 */
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// サイドタブのボタン
    /// </summary>
    public class UiColliderSideTabButton : UiColliderCallbacker
    {
        /// <summary>タブの種類</summary>
        public enum Type
        {
            User,
            Friend,
            Favorite,
            Block,
            Guild,
        }

        /// <summary>このタブの種類</summary>
        public Type type;

        /// <summary>タブのアイコン</summary>
        public Image imgIcon;

        /// <summary>選択されていないタブを暗くするマスク</summary>
        [SerializeField]
        private GameObject mask = null;

        /// <summary>
        /// マスクの表示を切り替える
        /// </summary>
        public void Mask(bool isMask)
        {
            // Unity's bool test on a GameObject is false when it is unassigned or destroyed, so a
            // tab without a mask ignores the call.
            if (mask)
            {
                mask.SetActive(isMask);
            }
        }
    }
}
