/*
 * Reads MasterVersionRecord rows into a BaseMasterData named version, using the same LoadTable
 * path as the other masters.
 */
namespace Delta.Network.Master
{
    using SQLite4Unity3d;

    /// <summary>
    /// マスターのバージョン一覧。MasterDataManager が登録しない(バージョンの比較にだけ使う)
    /// </summary>
    public class MasterVersion : BaseMasterData
    {
        public override string MasterName { get { return "version"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<MasterVersionRecord>());
        }
    }
}
