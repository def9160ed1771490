/*
 * Maps one row of the mst_avatar_coordinate table, through SQLite4Unity3d's Table and Column
 * attributes, to a set of avatar part IDs. Each row has an ID, name, gender and thumbnail name,
 * plus one mst_avatar_parts ID per slot: tops, bottoms, socks, shoes and eight accessory slots
 * from head to left ear. Only id is renamed, from the mst_avatar_coordinate_id column; every other
 * property is read from the column with its own name. The public start and end times are kept as
 * raw strings and are not parsed here. RecordString turns all of the fields into a single readable
 * line.
 */
using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// mst_avatar_coordinateテーブルのレコードクラス
    /// </summary>
    [Table("mst_avatar_coordinate")]
    public class AvatarCoordinateRecord : IMasterDataRecord
    {
        /// <summary>
        /// mst_avatar_coordinate_id
        /// </summary>
		[Column("mst_avatar_coordinate_id")]
		public int id { get; set; }
        /// <summary>
        /// 名前
        /// </summary>
		public string name { get; set; }
        /// <summary>
        /// 性別
        /// </summary>
		public int gender { get; set; }
        /// <summary>
        /// サムネイル名
        /// </summary>
		public string thumbnail_name { get; set; }

        /// <summary>
        /// 衣装IDのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_tops_id { get; set; }
        /// <summary>
        /// ボトムスのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_bottoms_id { get; set; }
        /// <summary>
        /// 靴下のmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_socks_id { get; set; }
        /// <summary>
        /// 靴のmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_shoes_id { get; set; }
        /// <summary>
        /// 頭のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_head_id { get; set; }
        /// <summary>
        /// 顔のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_face_id { get; set; }
        /// <summary>
        /// 胸のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_chest_id { get; set; }
        /// <summary>
        /// 背中のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_back_id { get; set; }
        /// <summary>
        /// 右腕のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_right_arm_id { get; set; }
        /// <summary>
        /// 左腕のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_left_arm_id { get; set; }
        /// <summary>
        /// 右耳のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_right_ear_id { get; set; }
        /// <summary>
        /// 左耳のアクセサリーのmst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_accessory_left_ear_id { get; set; }

        /// <summary>
        /// 公開開始日時
        /// </summary>
		public string public_started { get; set; }
        /// <summary>
        /// 公開終了日時
        /// </summary>
		public string public_ended { get; set; }

        /// <summary>
        /// レコード情報
        /// </summary>
        /// <returns></returns>
        public string RecordString()
        {
            // Lists every property in declaration order as name and value pairs. Strings are
            // inserted as they are, so a null name or thumbnail shows as nothing, and the integer
            // IDs use their default formatting.
            return $"id: {id} name: {name} gender: {gender}thumbnail_name{thumbnail_name} mst_avatar_parts_tops_id: {mst_avatar_parts_tops_id} mst_avatar_parts_bottoms_id: {mst_avatar_parts_bottoms_id} mst_avatar_parts_socks_id: {mst_avatar_parts_socks_id} mst_avatar_parts_shoes_id: {mst_avatar_parts_shoes_id} mst_avatar_parts_accessory_head_id: {mst_avatar_parts_accessory_head_id} mst_avatar_parts_accessory_face_id: {mst_avatar_parts_accessory_face_id} mst_avatar_parts_accessory_chest_id: {mst_avatar_parts_accessory_chest_id} mst_avatar_parts_accessory_back_id: {mst_avatar_parts_accessory_back_id} mst_avatar_parts_accessory_right_arm_id: {mst_avatar_parts_accessory_right_arm_id} mst_avatar_parts_accessory_left_arm_id: {mst_avatar_parts_accessory_left_arm_id} mst_avatar_parts_accessory_right_ear_id: {mst_avatar_parts_accessory_right_ear_id} mst_avatar_parts_accessory_left_ear_id: {mst_avatar_parts_accessory_left_ear_id} public_started: {public_started} public_ended: {public_ended}"; 
        }
    }
}
