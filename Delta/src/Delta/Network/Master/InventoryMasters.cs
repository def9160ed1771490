/*
 * Defines the item and category masters that InventoryMasterManager searches. Each one loads its
 * record type, ItemRecord or CategoryRecord, from SQLite through BaseMasterData.LoadRecords.
 */
namespace Delta.Network.Master
{
    using SQLite4Unity3d;

    /// <summary>
    /// アイテムのマスター
    /// </summary>
    public class ItemMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_item"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            // ItemRecord.category refers to CategoryRecord.category_id, and that link is what
            // GetMstIdListFromCategory follows.
            LoadRecords(connection.Table<ItemRecord>());
        }
    }

    /// <summary>
    /// カテゴリーのマスター
    /// </summary>
    public class CategoryMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_category"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<CategoryRecord>());
        }
    }
}
