/*
 * Defines the emote master, which reads EmoteMasterRecord rows from the SQLite connection through
 * the shared BaseMasterData loading path.
 */
namespace Delta.Network.Master
{
    using SQLite4Unity3d;

    /// <summary>
    /// エモートのマスター
    /// </summary>
    public class EmoteMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_emote"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<EmoteMasterRecord>());
        }
    }
}
