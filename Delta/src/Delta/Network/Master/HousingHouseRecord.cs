using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// mst_houseテーブルのレコードクラス
    /// </summary>
    [Table("mst_house")]
    public class HousingHouseRecord : IMasterDataRecord
    {
        /// <summary>
        /// mst_house_id
        /// </summary>
		[Column("mst_house_id")]
		public int id { get; set; }
        /// <summary>
        /// 名前
        /// </summary>
		public string name { get; set; }
        /// <summary>
        /// ソート番号
        /// </summary>
		public uint sort_no { get; set; }
        /// <summary>
        /// サムネイルリソース名
        /// </summary>
		public string thumbnail_name { get; set; }
        /// <summary>
        /// モデルリソース名
        /// </summary>
		public string model_name { get; set; }

        /// <summary>
        /// 初期床フィールドID
        /// </summary>
		public uint init_floor_id { get; set; }
        /// <summary>
        /// 初期壁フィールドID
        /// </summary>
		public uint init_wall_id { get; set; }
        /// <summary>
        /// 初期屋根フィールドID
        /// </summary>
		public uint init_roof_id { get; set; }
        /// <summary>
        /// 初期扉フィールドID
        /// </summary>
		public uint init_door_id { get; set; }

        /// <summary>
        /// 再配置時の必要経費
        /// </summary>
		public uint relocation_price { get; set; }
        /// <summary>
        /// 必要経費の支払い種別
        /// </summary>
		public uint payment_type { get; set; }
        /// <summary>
        /// 最大建造物数
        /// </summary>
		public uint max_furniture_num { get; set; }
        /// <summary>
        /// X方向のサイズ
        /// </summary>
		public float size_x { get; set; }
        /// <summary>
        /// Y方向のサイズ
        /// </summary>
		public float size_y { get; set; }
        /// <summary>
        /// Z方向のサイズ
        /// </summary>
		public float size_z { get; set; }

        /// <summary>
        /// 削除フラグ
        /// </summary>
		public bool is_deleted { get; set; }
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
            // Builds a single-line dump of the house record. Fields are run together with no
            // separator, the same as the furniture record. The float sizes go through default
            // string formatting, so how they look depends on the current culture. is_deleted
            // prints as True/False.
            return $"id: {id}name: {name}sort_no: {sort_no}thumbnail_name: {thumbnail_name}model_name: {model_name}init_floor_id: {init_floor_id}init_wall_id: {init_wall_id}init_roof_id: {init_roof_id}init_door_id: {init_door_id}relocation_price: {relocation_price}payment_type: {payment_type}max_furniture_num: {max_furniture_num}size_x: {size_x}size_y: {size_y}size_z: {size_z}is_deleted: {is_deleted.ToString()}public_started: {public_started}public_ended: {public_ended}"; 
        }
    }
}
