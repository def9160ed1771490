/*
 * Looks up item and category master rows by linear search over the record arrays, with no index or
 * cache of its own. Categories are grouped under a large id, and items point to a category by its
 * id. GetCategories followed by GetMstIdListFromCategory therefore walks from a large section down
 * to item ids.
 */
using System;
using System.Collections.Generic;
using Delta.Core.Utility;

namespace Delta.Network.Master
{
    /// <summary>
    /// 所持品で使うマスター(アイテム、カテゴリー)の参照
    /// Reads the tables loaded by MasterDataManager each time, so it follows reloads; every lookup
    /// gives null while a table is not loaded.
    /// </summary>
    public class InventoryMasterManager
    {
        private CategoryRecord[] GetCategoryRecords()
        {
            var master = SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<CategoryMaster>();
            return master != null ? master.GetRecordValues<CategoryRecord>() : null;
        }

        private ItemRecord[] GetItemRecords()
        {
            var master = SingletonMonoBehaviour<MasterDataManager>.Instance.GetMasterData<ItemMaster>();
            return master != null ? master.GetRecordValues<ItemRecord>() : null;
        }

        /// <summary>
        /// IDが一致するカテゴリー
        /// </summary>
        public CategoryRecord GetCategoryMatchData(int categoryId)
        {
            var records = GetCategoryRecords();
            if (records == null) return null;
            // Array.Find returns the first match in table order, or null when no category has that
            // id.
            return Array.Find(records, record => record.category_id == categoryId);
        }

        /// <summary>
        /// 大項目に属するカテゴリー一覧
        /// </summary>
        public List<CategoryRecord> GetCategories(int largeId)
        {
            var records = GetCategoryRecords();
            if (records == null) return null;
            // An empty list means the table is loaded but no category has that large id, while
            // null means the table is not loaded.
            return new List<CategoryRecord>(Array.FindAll(records, record => record.category_large_id == largeId));
        }

        /// <summary>
        /// カテゴリーに属するアイテムのマスターID一覧
        /// </summary>
        public List<int> GetMstIdListFromCategory(CategoryRecord category)
        {
            var records = GetItemRecords();
            // A null category gives null just like an unloaded item table, whereas a category with
            // no items gives an empty list.
            if (category == null || records == null) return null;
            var idList = new List<int>();
            foreach (var record in records)
            {
                if (record.category == category.category_id)
                {
                    // Ids are added in item table order.
                    idList.Add(record.id);
                }
            }
            return idList;
        }

        /// <summary>
        /// IDが一致するアイテム
        /// </summary>
        public ItemRecord GetItemMaster(int id)
        {
            var records = GetItemRecords();
            if (records == null) return null;
            return Array.Find(records, record => record.id == id);
        }
    }
}
