/*
 * Maps a row of mst_color to a named color, its hexadecimal RGB code and a publication window.
 * RecordString prints these values for logging.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// カラーマスター情報クラス
    /// </summary>
    [Table("mst_color")]
    public class ColorRecord : IMasterDataRecord
    {
        /// <summary>
        /// id is read from the mst_color_id column.
        /// </summary>
        [Column("mst_color_id")]
        /// <summary>
        /// カラーマスターのID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// カラーの名前
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// HTMLやCSSで使われる16進数RGB表記の色
        /// </summary>
        public string color_code { get; set; }

        /// <summary>
        /// 公開開始日
        /// </summary>
        public string public_started { get; set; }

        /// <summary>
        /// 公開終了日
        /// </summary>
        public string public_ended { get; set; }

        /// <summary>
        /// color_code is printed as stored text and is not parsed into a color here; the order is
        /// id, code, name, dates.
        /// </summary>
        public string RecordString()
        {
            return "id: " + this.id +
                   " color_code: " + this.color_code +
                   " name: " + this.name +
                   " public_started: " + this.public_started +
                   " public_ended: " + this.public_ended;
        }
    }
}
