/*
 * Builds a popup menu with one button per dictionary entry by cloning a hidden template button
 * under the same parent. The key becomes the label and the value runs on press. Each Initialize
 * destroys the buttons from the previous call before building new ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 項目(ボタン)を並べたメニューのポップアップ。項目ごとに名前と押したときの処理を渡す
    /// </summary>
    public class CommonSetting : PopupBase
    {
        /// <summary>項目のボタンのひな形(非表示にしておく)</summary>
        [SerializeField] private UiColliderCallbacker itemTemplate = null;

        /// <summary>
        /// Clones made by Initialize, kept so the next call can remove them.
        /// </summary>
        private readonly List<UiColliderCallbacker> items_ = new List<UiColliderCallbacker>();

        /// <summary>
        /// 項目を並べ直す。キーがボタンの文字、値が押したときの処理
        /// </summary>
        public void Initialize(Dictionary<string, Action> settings)
        {
            foreach (var item in items_)
            {
                Destroy(item.gameObject);
            }
            items_.Clear();
            // With no template or no settings the menu is left empty.
            if (itemTemplate == null || settings == null)
            {
                return;
            }
            foreach (var setting in settings)
            {
                // Clones are placed under the template's parent so they sit in the same layout as
                // the template.
                var item = Instantiate(itemTemplate, itemTemplate.transform.parent);
                item.gameObject.SetActive(true);
                item.SetText = setting.Key;
                // Any callback carried over from the template is dropped before the entry's action
                // is bound.
                item.ClearCallback();
                item.Callback = setting.Value.Invoke;
                items_.Add(item);
            }
        }
    }
}
