/*
 * Maps one row of the mst_avatar_view_parts table to a record of six flags for the avatar body
 * regions (hair, face, tops, bottoms, socks, shoes) and a publication window kept as raw strings.
 * RecordString flattens every column into one line for logging.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// SQLite4Unity3d reads rows of the table named here into instances, so the downloaded database
    /// must contain a table with exactly this name.
    /// </summary>
    [Table("mst_avatar_view_parts")]
    /// <summary>
    /// アバターで表示するパーツマスター情報クラス
    /// </summary>
    public class AvatarViewPartsRecord : IMasterDataRecord
    {
        /// <summary>
        /// id is read from mst_avatar_view_parts_id, the same column name that AvatarPartsRecord
        /// carries in its mst_avatar_view_parts_id property.
        /// </summary>
        [Column("mst_avatar_view_parts_id")]
        /// <summary>
        /// ID
        /// </summary>
        /// <value>ID</value>
        public int id { get; set; }

        /// <summary>
        /// 髪の毛を使用するかどうか
        /// </summary>
        /// <value>髪の毛を使用するかどうか</value>
        public bool view_parts_hair { get; set; }

        /// <summary>
        /// 顔を使用するかどうか
        /// </summary>
        /// <value>顔を使用するかどうか</value>
        public bool view_parts_face { get; set; }

        /// <summary>
        /// トップスを使用するかどうか
        /// </summary>
        /// <value>トップスを使用するかどうか</value>
        public bool view_parts_tops { get; set; }

        /// <summary>
        /// ボトムスを使用するかどうか
        /// </summary>
        /// <value>ボトムスを使用するかどうか</value>
        public bool view_parts_bottoms { get; set; }

        /// <summary>
        /// 靴下を使用するかどうか
        /// </summary>
        /// <value>靴下を使用するかどうか</value>
        public bool view_parts_socks { get; set; }

        /// <summary>
        /// 靴を使用するかどうか
        /// </summary>
        /// <value>靴を使用するかどうか</value>
        public bool view_parts_shoes { get; set; }

        /// <summary>
        /// 公開開始日
        /// </summary>
        public string public_started { get; set; }

        /// <summary>
        /// 公開終了日
        /// </summary>
        public string public_ended { get; set; }

        /// <summary>
        /// Lists all columns in declaration order; the flags print as True or False through the
        /// default bool-to-string conversion.
        /// </summary>
        public string RecordString()
        {
            // A null date string adds nothing after its label, so a missing public_ended shows as
            // an empty value.
            return "id: " + id +
                   " view_parts_hair: " + view_parts_hair +
                   " view_parts_face: " + view_parts_face +
                   " view_parts_tops: " + view_parts_tops +
                   " view_parts_bottoms: " + view_parts_bottoms +
                   " view_parts_socks: " + view_parts_socks +
                   " view_parts_shoes: " + view_parts_shoes +
                   " public_started: " + public_started +
                   " public_ended: " + public_ended;
        }
    }
}
