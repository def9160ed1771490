/*
 * Maps a row of mst_color_palette, tying a category id to three color ids (base, light and dark)
 * with a publication window kept as strings. RecordString prints all seven columns on one line.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    [Table("mst_color_palette")]
    /// <summary>
    /// カラーパレットマスター情報クラス
    /// </summary>
    public class ColorPaletteRecord : IMasterDataRecord
    {
        /// <summary>
        /// id is read from mst_color_palette_id, the column name that AvatarSkinPartsRecord uses
        /// for its mst_color_palette_id property.
        /// </summary>
        [Column("mst_color_palette_id")]
        /// <summary>カラーパレットマスターのID</summary>
        public int id { get; set; }

        /// <summary>アバターパーツマスターのカテゴリーID</summary>
        public int mst_category_id { get; set; }

        /// <summary>ベースカラーマスターのID</summary>
        public int mst_base_color_id { get; set; }

        /// <summary>ライトカラーマスターのID</summary>
        public int mst_light_color_id { get; set; }

        /// <summary>ダークカラーマスターのID</summary>
        public int mst_dark_color_id { get; set; }

        /// <summary>公開開始日</summary>
        public string public_started { get; set; }

        /// <summary>公開終了日</summary>
        public string public_ended { get; set; }

        public string RecordString()
        {
            // The + concatenation turns the int ids into decimal text, and a null date adds
            // nothing after its label.
            return "id: " + id +
                   " mst_category_id: " + mst_category_id +
                   " mst_base_color_id: " + mst_base_color_id +
                   " mst_light_color_id: " + mst_light_color_id +
                   " mst_dark_color_id: " + mst_dark_color_id +
                   " public_started: " + public_started +
                   " public_ended: " + public_ended;
        }
    }
}
