/*
 * Holds one master category record for a toggle in a category list and labels the toggle with the
 * record's name from the master localization table. Callbacker exposes the toggle so other code
 * can read or replace it.
 */
using System;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Network.Master;
using UnityEngine;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// カテゴリーノード
    /// </summary>
    public class NodeCategory : NodeBase
    {
        #region inspector
        /// <summary> 選択用 </summary>
        [SerializeField]
        private UiColliderToggleCallbacker toggleCallbacker;
        #endregion inspector


        public UiColliderToggleCallbacker Callbacker { get => this.toggleCallbacker; set => this.toggleCallbacker = value; }


        /// <summary> 対象</summary>
        public CategoryRecord categoryData { get; private set; }


        public void SetInfo(CategoryRecord itemCategory)
        {
            // The label is looked up before the record is stored; a null record throws here and
            // leaves categoryData unchanged.
            this.toggleCallbacker.SetText = Singleton<ApplicationLanguage>.Instance.Localiz.GetText(Localizer.Type.Master, itemCategory.name);
            this.categoryData = itemCategory;
        }
    }
}
