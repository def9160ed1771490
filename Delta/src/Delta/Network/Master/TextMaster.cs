namespace Delta.Network.Master
{
    using SQLite4Unity3d;

    /// <summary>
    /// ローカライズテキストのマスターのベース
    /// Each language has its own table, so the name is the base name followed by the language
    /// code given by SetLanguage (for example localize_ui_text_jpn).
    /// </summary>
    public abstract class TextMaster : BaseMasterData
    {
        /// <summary>言語コード</summary>
        private string language = "";

        /// <summary>言語を除いたマスター名</summary>
        protected abstract string BaseName { get; }

        public override string MasterName { get { return BaseName + "_" + language; } }

        /// <summary>
        /// 言語を設定する。マスター名が変わるため登録前に呼ぶ
        /// </summary>
        public void SetLanguage(string language)
        {
            this.language = language;
        }

        protected override void LoadTable(SQLiteConnection connection)
        {
            LoadRecords(connection.Table<LocalizeTextRecord>());
        }
    }

    /// <summary>
    /// システムテキストのマスター。起動直後に使うため StreamingAssets から読む
    /// </summary>
    public class LocalizeSystemTextMaster : TextMaster
    {
        protected override string BaseName { get { return "localize_system_text"; } }

        public override bool IsStreamingAssets { get { return true; } }
    }

    /// <summary>
    /// UIテキストのマスター
    /// </summary>
    public class LocalizeUITextMaster : TextMaster
    {
        protected override string BaseName { get { return "localize_ui_text"; } }
    }

    /// <summary>
    /// マスターデータ内の名称テキストのマスター
    /// </summary>
    public class LocalizeMasterTextMaster : TextMaster
    {
        protected override string BaseName { get { return "localize_master_text"; } }
    }
}
