/*
 * Eight master definitions for avatar parts, body and face presets, skin parts, coordinates, view
 * parts, color palettes and colors. Each is a BaseMasterData that returns its own name from
 * MasterName. In LoadTable, each one asks SQLite4Unity3d for the table mapped to its record class
 * and hands that query to LoadRecords in the base class. The table that is read is chosen by the
 * record type, not by MasterName, so changing MasterName alone does not change which rows are
 * loaded.
 */
namespace Delta.Network.Master
{
    using SQLite4Unity3d;

    /// <summary>
    /// アバターパーツのマスター
    /// </summary>
    public class AvatarPartsMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_avatar_parts"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            // connection.Table<T>() returns a query that is run only when LoadRecords enumerates
            // it.
            LoadRecords(connection.Table<AvatarPartsRecord>());
        }
    }

    /// <summary>
    /// アバターの体プリセットのマスター
    /// </summary>
    public class AvatarPresetBodyMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_avatar_preset_body"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<AvatarPresetBodyRecord>());
        }
    }

    /// <summary>
    /// アバターの顔プリセットのマスター
    /// </summary>
    public class AvatarPresetFaceMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_avatar_preset_face"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<AvatarPresetFaceRecord>());
        }
    }

    /// <summary>
    /// アバターの肌パーツのマスター
    /// </summary>
    public class AvatarSkinPartsMaster : BaseMasterData
    {
        /// <summary>
        /// The name ends in parts_skin, even though the class and the record type are named skin
        /// parts.
        /// </summary>
        public override string MasterName { get { return "mst_avatar_parts_skin"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<AvatarSkinPartsRecord>());
        }
    }

    /// <summary>
    /// アバターのコーディネートのマスター
    /// </summary>
    public class AvatarCoordinateMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_avatar_coordinate"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<AvatarCoordinateRecord>());
        }
    }

    /// <summary>
    /// アバターの表示パーツのマスター
    /// </summary>
    public class AvatarViewPartsMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_avatar_view_parts"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<AvatarViewPartsRecord>());
        }
    }

    /// <summary>
    /// カラーパレットのマスター
    /// </summary>
    public class ColorPaletteMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_color_palette"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<ColorPaletteRecord>());
        }
    }

    /// <summary>
    /// カラーのマスター
    /// </summary>
    public class ColorMaster : BaseMasterData
    {
        public override string MasterName { get { return "mst_color"; } }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<ColorRecord>());
        }
    }
}
