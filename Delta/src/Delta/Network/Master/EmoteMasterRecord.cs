using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// エモートマスターデータクラス
    /// </summary>
    [Table("mst_emote")]
    public class EmoteMasterRecord : IMasterDataRecord
    {
        /// <summary>
        /// エモートマスターID
        /// </summary>
        [PrimaryKey]
        public int emote_id { get; set; }

        /// <summary>
        /// エモート名
        /// </summary>
        /// <value>エモート名</value>
        public string name { get; set; }

        /// <summary>
        /// エモートアイコン画像名
        /// </summary>
        /// <value>エモートアイコン画像名</value>
        public string icon_name { get; set; }

        /// <summary>
        /// アセットバンドル名
        /// </summary>
        /// <value>アセットバンドル名</value>
        [Column("asset_bundle_name")]
        public string assetbundle_name { get; set; }

        /// <summary>
        /// モーション名
        /// </summary>
        /// <value>モーション名</value>
        public string motion_name { get; set; }

        /// <summary>
        /// エフェクト名
        /// </summary>
        /// <value>エフェクト名</value>
        public string effect_name { get; set; }

        /// <summary>
        /// 無料エモートを選択するかどうか
        /// </summary>
        /// <value>無料エモートを選択するかどうか</value>
        public bool is_use_free { get; set; }

        /// <summary>
        /// 椅子に座りながら使用できるか
        /// </summary>
        /// <value>椅子に座りながら使用できるか</value>
        public bool is_on_chair { get; set; }

        /// <summary>
        /// デフォルトのエモート時間
        /// </summary>
        /// <value>デフォルトのエモート時間(秒)</value>
        public float effect_end_time { get; set; }

        /// <summary>
        /// ソート順
        /// </summary>
        /// <value>ソート順</value>
        public int sort_no { get; set; }

        /// <summary>
        /// Column is needed here because the property name differs from the stored name.
        /// </summary>
        [Column("public_started")]
        /// <summary>
        /// 公開開始日
        /// </summary>
        public string publicStarted { get; set; }

        /// <summary>
        /// Column is needed here because the property name differs from the stored name.
        /// </summary>
        [Column("public_ended")]
        /// <summary>
        /// 公開終了日
        /// </summary>
        public string publicEnded { get; set; }

        /// <summary>
        /// Leaves out the flags, the duration, the sort number and the publish dates.
        /// </summary>
        public string RecordString()
        {
            return "emote_id: " + emote_id +
                   " icon_name: " + icon_name +
                   " assetbundle_name: " + assetbundle_name +
                   " motion_name: " + motion_name +
                   " effect_name: " + effect_name;
        }
    }
}
