using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// localize_textテーブルのレコードクラス
    /// </summary>
    [Table("localize_text")]
    public class LocalizeTextRecord : IMasterDataRecord
    {
        /// <summary>
        /// localize_text_label
        /// </summary>
        public string label { get; set; }
        /// <summary>
        /// localize_text_text
        /// </summary>
        public string text { get; set; }

        /// <summary>
        /// レコード情報
        /// </summary>
        /// <returns></returns>
        public string RecordString()
        {
            // Dumps the label and its localized text; a null value prints as nothing after its
            // label.
            return $"label:{label} text:{text}";
        }
    }
}
