/*
 * Binds the mst_event_preset table to a record with no mapped columns; RecordString returns an
 * empty string.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// イベント管理マスター情報の基礎クラス
    /// </summary>
    [Table("mst_event_preset")]
    public class EventPresetRecord : IMasterDataRecord
    {
        public string RecordString()
        {
            return "";
        }
    }
}
