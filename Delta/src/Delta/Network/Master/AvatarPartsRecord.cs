using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// Rows are matched to this type through this table name.
    /// </summary>
    [Table("mst_avatar_parts")]
    /// <summary>
    /// アバターパーツマスター情報
    /// </summary>
    public class AvatarPartsRecord : IMasterDataRecord
    {
        /// <summary>
        /// Not marked PrimaryKey; uniqueness is up to the data.
        /// </summary>
        [Column("mst_avatar_parts_id")]
        /// <summary>
        /// ID
        /// </summary>
        /// <value>ID</value>
        public int id { get; set; }

        /// <summary>
        /// カテゴリーマスターのID
        /// </summary>
        public int mst_category_id { get; set; }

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
        /// gender = 0 : 女性用<br>
        /// gender = 1 : 男性用<br>
        /// gender = 2 : 男女共用
        /// </summary>
        /// <value>ジェンダー(性別)</value>
        public int gender { get; set; }

        /// <summary>
        /// アセット名
        /// </summary>
        /// <value>アセット名</value>
        public string asset_name { get; set; }

        /// <summary>
        /// サムネイル
        /// </summary>
        /// <value>サムネイル名</value>
        public string thumbnail_name { get; set; }

        /// <summary>
        /// デフォルト時に表示するパーツフラグ分類
        /// </summary>
        /// <value>デフォルトで表示するパーツフラグ分類</value>
        public int mst_avatar_view_parts_id { get; set; }

        /// <summary>
        /// アバターのレアリティ
        /// </summary>
        public int rarity { get; set; }

        /// <summary>
        /// 渡すことの出来るアイテムかどうか
        /// </summary>
        public bool is_can_present { get; set; }

        /// <summary>
        /// 交換出来るアイテムかどうか
        /// </summary>
        public bool is_can_trade { get; set; }

        /// <summary>
        /// 売却することが出来るアイテムかどうか
        /// </summary>
        public bool is_can_stall { get; set; }

        /// <summary>
        /// Itemの最大の売値
        /// </summary>
        public int sale_price { get; set; }

        /// <summary>
        /// Itemの最大の所持数
        /// </summary>
        public int possess_limit { get; set; }

        /// <summary>
        /// 公開開始日
        /// </summary>
        public string public_started { get; set; }

        /// <summary>
        /// 公開終了日
        /// </summary>
        public string public_ended { get; set; }

        /// <summary>
        /// Lists every field, useful for comparing rows when checking a data update.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id +
                   " mst_category_id: " + mst_category_id +
                   " name: " + name +
                   " profile: " + profile +
                   " gender: " + gender +
                   " asset_name: " + asset_name +
                   " thumbnail_name: " + thumbnail_name +
                   " mst_avatar_view_parts_id: " + mst_avatar_view_parts_id +
                   " rarity: " + rarity +
                   " is_can_present: " + is_can_present +
                   " is_can_trade: " + is_can_trade +
                   " is_can_stall: " + is_can_stall +
                   " sale_price: " + sale_price +
                   " possess_limit: " + possess_limit +
                   " public_started: " + public_started +
                   " public_ended: " + public_ended;
        }
    }
}
