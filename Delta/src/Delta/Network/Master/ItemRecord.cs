/*
 * Maps a row of mst_item to an item definition: name and description, an effect value, effect and
 * icon names, a sort number, a publication grade and window, rarity, flags for giving, trading and
 * selling, a maximum sale price and a possession cap. Most properties use camelCase names bound to
 * snake_case columns through Column attributes, so a renamed property keeps working only while its
 * attribute still names the right column.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// アイテムマスター情報クラス
    /// </summary>
    [Table("mst_item")]
    public class ItemRecord : IMasterDataRecord
    {
        /// <summary>
        /// item_id is declared the primary key, so the mapping treats id as the identity of each
        /// row.
        /// </summary>
        [PrimaryKey]
        [Column("item_id")]
        /// <summary>
        /// ユニークID
        /// </summary>
        public int id { get; set; }

        [Column("item_category")]
        /// <summary>
        /// カテゴリー
        /// </summary>
        public int category { get; set; }

        /// <summary>
        /// name is read from item_name, not from a column called name.
        /// </summary>
        [Column("item_name")]
        /// <summary>
        /// アイテム名
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 説明文
        /// </summary>
        public string profile { get; set; }

        /// <summary>
        /// 効果値
        /// </summary>
        public int value { get; set; }

        [Column("effect_name")]
        /// <summary>
        /// エフェクト
        /// </summary>
        public string effectName { get; set; }

        [Column ("icon_name")]
        /// <summary>
        /// アイコン画像名
        /// </summary>
        public string iconName { get; set; }

        [Column("sort_no")]
        /// <summary>
        /// ソート番号
        /// </summary>
        public int sortNo { get; set; }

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
        /// このItemの稀少性
        /// </summary>
        public int rarity { get; set; }

        /// <summary>
        /// isPresent, isTrade and isStall read the same is_can_present, is_can_trade and
        /// is_can_stall columns that AvatarPartsRecord exposes under their column names.
        /// </summary>
        [Column("is_can_present")]
        /// <summary>
        /// 渡すことの出来るアイテムかどうか
        /// </summary>
        public bool isPresent { get; set; }

        [Column("is_can_trade")]
        /// <summary>
        /// 交換出来るアイテムかどうか
        /// </summary>
        public bool isTrade { get; set; }

        [Column("is_can_stall")]
        /// <summary>
        /// 売却することが出来るアイテムかどうか
        /// </summary>
        public bool isStall { get; set; }

        /// <summary>
        /// price is read from sale_price; per its summary it is the highest price the item can sell
        /// for.
        /// </summary>
        [Column("sale_price")]
        /// <summary>
        /// Itemの最大の売値
        /// </summary>
        public int price { get; set; }

        /// <summary>
        /// possessLimit is read from possess_limit and gives the most copies of the item that can
        /// be held.
        /// </summary>
        [Column("possess_limit")]
        /// <summary>
        /// Itemの最大の所持数
        /// </summary>
        public int possessLimit { get; set; }

        /// <summary>
        /// Logs the descriptive and publication fields only; rarity, the three flags, price and
        /// possessLimit are left out of the string.
        /// </summary>
        public string RecordString()
        {
            return "id: " + id +
                   " category: " + category +
                   " name: " + name +
                   " profile: " + profile +
                   " value: " + value +
                   " effectName: " + effectName +
                   " iconName: " + iconName +
                   " sortNo: " + sortNo +
                   " publicGrade: " + publicGrade +
                   " publicStarted: " + publicStarted +
                   " publicEnded: " + publicEnded;
        }
    }
}
