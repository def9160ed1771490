using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// Gender codes here are the reverse of the avatar parts table for values 0 and 1.
    /// </summary>
    [Table("mst_avatar_parts_skin")]
    /// <summary>
    /// アバターパーツスキンマスター情報
    /// </summary>
    public class AvatarSkinPartsRecord : IMasterDataRecord
    {
        /// <summary>
        /// Not marked PrimaryKey; uniqueness is up to the data.
        /// </summary>
        [Column("mst_avatar_parts_skin_id")]
        /// <summary>
        /// ID
        /// </summary>
        /// <value>ID</value>
        public int id { get; set; }

        /// <summary>
        /// アバターのパーツ名
        /// </summary>
        /// <value>アバターのパーツ名</value>
        public string name { get; set; }

        /// <summary>
        /// パーツ説明
        /// </summary>
        /// <value>パーツ説明</value>
        public string profile { get; set; }

        /// <summary>
        /// ジェンダー(性別)<br>
        /// gender = 0 : 男性用<br>
        /// gender = 1 : 女性用<br>
        /// gender = 2 : 男女共用
        /// </summary>
        /// <value>ジェンダー(性別)</value>
        public int gender { get; set; }

        /// <summary>
        /// 顔用テクスチャ画像名
        /// </summary>
        /// <value>顔用テクスチャ画像名</value>
        public string face_texture_name { get; set; }

        /// <summary>
        /// ボディー用テクスチャ画像名
        /// </summary>
        /// <value>ボディー用テクスチャ画像名</value>
        public string body_texture_name { get; set; }

        /// <summary>
        /// カラーパレットマスターのID
        /// </summary>
        public int mst_color_palette_id { get; set; }

        /// <summary>
        /// 公開開始日
        /// </summary>
        public string public_started { get; set; }

        /// <summary>
        /// 公開終了日
        /// </summary>
        public string public_ended { get; set; }

        /// <summary>
        /// The label spells pallete differently from the property name.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id +
                   " name: " + name +
                   " profile: " + profile +
                   " gender: " + gender +
                   " face_texture_name: " + face_texture_name +
                   " body_texture_name: " + body_texture_name +
                   " mst_color_pallete_id: " + mst_color_palette_id +
                   " public_started: " + public_started +
                   " public_ended: " + public_ended;
        }
    }
}
