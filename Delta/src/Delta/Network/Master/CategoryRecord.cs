using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// カテゴリーマスター情報クラス
    /// </summary>
    [Table("mst_category")]
    public class CategoryRecord : IMasterDataRecord
    {
        /// <summary>
        /// The attributes sit above the comment but still apply to category_id.
        /// </summary>
        [PrimaryKey]
        [Column("mst_category_id")]

        /// <summary>
        /// カテゴリーのID
        /// </summary>
        public uint category_id { get; set; }

        /// <summary>
        /// アイテム大カテゴリーマスタのID
        /// </summary>
        public long category_large_id { get; set; }

        /// <summary>
        /// アイテム小カテゴリーマスタのID
        /// </summary>
        public long category_small_id { get; set; }

        /// <summary>
        /// Column is needed here because the property name differs from the stored name.
        /// </summary>
        [Column("public_grade")]
        /// <summary>
        /// 公開指定
        /// </summary>
        public int publicGrade { get; set; }

        /// <summary>
        /// Stored as text, not as a date type.
        /// </summary>
        [Column("public_started")]
        /// <summary>
        /// 公開開始日
        /// </summary>
        public string publicStarted { get; set; }

        /// <summary>
        /// Stored as text, not as a date type.
        /// </summary>
        [Column("public_ended")]
        /// <summary>
        /// 公開終了日
        /// </summary>
        public string publicEnded { get; set; }

        /// <summary>
        /// カテゴリーの名前
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// カテゴリーのアイコン名
        /// </summary>
        public string icon_name { get; set; }

        /// <summary>
        /// ソート順
        /// </summary>
        public int sort { get; set; }

        /// <summary>
        /// 削除フラグ
        /// </summary>
        public bool delete_flg { get; set; }

        /// <summary>
        /// Shows only the id and the name, with no separator before the name label.
        /// </summary>
        public string RecordString()
        {
            return "item_category_large_id: " + this.category_id +
                   "item_category_large_name:" + this.name;
        }
    }
}
