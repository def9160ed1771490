/*
 * Maps a row of mst_item_set: each row belongs to a set group and names one entry by category plus
 * an item, avatar-part or housing-part id, with a count and publication data. Rows that share a
 * groupId together make up one set.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// ItemSetマスターデータ
    /// </summary>
    [Table("mst_item_set")]
    public class ItemSetRecord : IMasterDataRecord
    {

        /// <summary>
        /// id comes from mst_item_set_id and is unique per row, while groupId repeats across every
        /// row of the same set.
        /// </summary>
        [Column("mst_item_set_id")]
        /// <summary>
        /// マスターデータ内でのユニークなID
        /// </summary>
        public int id { get; set; }

        [Column("item_set_id")]
        /// <summary>
        /// ItemSetのグループID
        /// </summary>
        public int groupId { get; set; }

        [Column("mst_category")]
        /// <summary>
        /// アイテムカテゴリー
        /// </summary>
        public int category { get; set; }

        [Column("mst_item_id")]
        /// <summary>
        /// アイテムマスターのID
        /// </summary>
        public int itemId { get; set; }

        /// <summary>
        /// avatarId is read from mst_avatar_parts_id, the column AvatarPartsRecord maps its own id
        /// from.
        /// </summary>
        [Column("mst_avatar_parts_id")]
        /// <summary>
        /// アバター部位マスターのID
        /// </summary>
        public int avatarId { get; set; }

        /// <summary>
        /// housingId is read from mst_housing_parts_id.
        /// </summary>
        [Column("mst_housing_parts_id")]
        /// <summary>
        /// 空き家装飾マスターのID
        /// </summary>
        public int housingId { get; set; }

        /// <summary>
        /// セットの個数
        /// </summary>
        public int num { get; set; }


        [Column("public_grade")]
        /// <summary>
        /// 公開指定
        /// </summary>
        public int publicGrade { get; set; }

        [Column("public_started")]
        /// <summary>
        /// 公開開始日
        /// </summary>
        public string publicStarted { get; set; }

        [Column("public_ended")]
        /// <summary>
        /// 公開終了日
        /// </summary>
        public string publicEnded { get; set; }

        /// <summary>
        /// The labels differ from the property names: id prints as setId and groupId prints as id.
        /// housingId is not included.
        /// </summary>
        public string RecordString()
        {
            return "setId: " + id +
                   " id: " + groupId +
                   " category: " + category +
                   " itemId: " + itemId +
                   " avatarId: " + avatarId +
                   " num: " + num +
                   " publicGrade: " + publicGrade +
                   " publicStarted: " + publicStarted +
                   " publicEnded: " + publicEnded;
        }
    }
}
