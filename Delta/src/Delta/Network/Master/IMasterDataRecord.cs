namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータのレコード
    /// One row of a master table.
    /// </summary>
    public interface IMasterDataRecord
    {
        /// <summary>
        /// レコード情報(ログ用の文字列)
        /// </summary>
        string RecordString();
    }
}
