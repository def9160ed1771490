using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// mst_housing_itemテーブルのレコードクラス
    /// </summary>
    [Table("mst_housing_item")]
    public class HousingInteriorRecord : IMasterDataRecord
    {
        /// <summary>
        /// mst_housing_item_id
        /// </summary>
		[Column("mst_housing_item_id")]
		public int id { get; set; }

        /// <summary>
        /// カテゴリの mst_category_id
        /// </summary>
		public int mst_category { get; set; }

        /// <summary>
        /// 名前
        /// </summary>
		public string name { get; set; }
        /// <summary>
        /// サムネイルリソース名
        /// </summary>
		public string thumbnail_name { get; set; }
        /// <summary>
        /// 詳細説明
        /// </summary>
		public string profile { get; set; }
        /// <summary>
        /// ソート番号
        /// </summary>
		public int sort_no { get; set; }

        /// <summary>
        /// レアリティ
        /// </summary>
		public int rarity { get; set; }
        /// <summary>
        /// プレゼント可能フラグ
        /// </summary>
		public int is_can_present { get; set; }
        /// <summary>
        /// 取引可能フラグ
        /// </summary>
		public int is_can_trade { get; set; }
        /// <summary>
        /// 露店可能フラグ
        /// </summary>
		public int is_can_stall { get; set; }
        /// <summary>
        /// 売却価格
        /// </summary>
		public int sale_price { get; set; }
        /// <summary>
        /// 所持上限
        /// </summary>
		public int possess_limit { get; set; }
        /// <summary>
        /// 公開基準
        /// </summary>
		public int public_grade { get; set; }
        /// <summary>
        /// 有効期限日時
        /// </summary>
		public string expiration_date { get; set; }


        /// <summary>
        /// 固定位置アイテムフラグ
        /// </summary>
		public bool is_set_bottom { get; set; }

        /// <summary>
        ///床に置けるインテリアかどうか 
        /// </summary>
		public bool is_interior_floor { get; set; }
        /// <summary>
        /// 棚に置けるインテリアかどうか
        /// </summary>
		public bool is_interior_rack { get; set; }
        /// <summary>
        /// 壁に置けるインテリアかどうか
        /// </summary>
		public bool is_interior_wall { get; set; }
        /// <summary>
        /// 天井に置けるインテリアかどうか
        /// </summary>
		public bool is_interior_hang { get; set; }
        /// <summary>
        /// 床に置けるオブジェクトかどうか
        /// </summary>
		public bool is_object_floor { get; set; }
        /// <summary>
        /// 壁に置けるオブジェクトかどうか
        /// </summary>
		public bool is_object_wall { get; set; }
        /// <summary>
        /// 天井に置けるオブジェクトかどうか
        /// </summary>
		public bool is_object_hang { get; set; }
        /// <summary>
        /// 屋外の床に置けるインテリアかどうか
        /// </summary>
		public bool is_terrain_floor { get; set; }
        /// <summary>
        /// 屋外の棚に置けるインテリアかどうか
        /// </summary>
		public bool is_terrain_rack { get; set; }
        /// <summary>
        /// 屋外の壁に置けるインテリアかどうか
        /// </summary>
		public bool is_terrain_wall { get; set; }
        /// <summary>
        /// 屋外の天井に置けるインテリアかどうか
        /// </summary>
		public bool is_terrain_hang { get; set; }

        /// <summary>
        /// オブジェクトのサイズ
        /// </summary>
		public int size { get; set; }

        /// <summary>
        /// 発見時アクションの種別
        /// </summary>
		public int found_action_type { get; set; }
        /// <summary>
        /// 発見時アクションの獲得数
        /// </summary>
		public int found_amount { get; set; }
        /// <summary>
        /// ギミックの種別
        /// </summary>
		public int gimmick_type { get; set; }
        /// <summary>
        /// ギミックのリソース名
        /// </summary>
		public int gimmick_resource { get; set; }
        /// <summary>
        /// アクション種別
        /// </summary>
		public int action_type { get; set; }

        /// <summary>
        /// 削除フラグ
        /// </summary>
		public int is_deleted { get; set; }
        /// <summary>
        /// 公開開始日時
        /// </summary>
		public string public_started { get; set; }
        /// <summary>
        /// 公開終了日時
        /// </summary>
		public string public_ended { get; set; }

        /// <summary>
        /// 置くPrefabのパス
        /// </summary>
		public string prefab_path { get; set; }

        /// <summary>
        /// レコード情報
        /// </summary>
        /// <returns></returns>
        public string RecordString()
        {
            // Builds a single-line dump of the furniture record. Unlike the avatar records, no
            // separator comes between a value and the next label (for example "id:5mst_category:
            // 3"), so the text cannot be split back into fields on spaces. The bool placement
            // flags print as True/False through ToString(), while the flag columns of int type
            // print as numbers.
            return $"id:{id}mst_category: {mst_category}name: {name}thumbnail_name: {thumbnail_name}profile: {profile}sort_no: {sort_no}rarity: {rarity}is_can_present: {is_can_present}is_can_trade: {is_can_trade}is_can_stall: {is_can_stall}sale_price: {sale_price}possess_limit: {possess_limit}public_grade: {public_grade}expiration_date: {expiration_date}is_set_bottom: {is_set_bottom.ToString()}is_interior_floor: {is_interior_floor.ToString()}is_interior_rack: {is_interior_rack.ToString()}is_interior_wall: {is_interior_wall.ToString()}is_interior_hang: {is_interior_hang.ToString()}is_object_floor: {is_object_floor.ToString()}is_object_wall: {is_object_wall.ToString()}is_object_hang: {is_object_hang.ToString()}is_terrain_floor: {is_terrain_floor.ToString()}is_terrain_rack: {is_terrain_rack.ToString()}is_terrain_wall: {is_terrain_wall.ToString()}is_terrain_hang: {is_terrain_hang.ToString()}size: {size}found_action_type: {found_action_type}found_amount: {found_amount}gimmick_type: {gimmick_type}gimmick_resource: {gimmick_resource}action_type: {action_type}is_deleted: {is_deleted}public_started: {public_started}public_ended: {public_ended}"; 
        }
    }
}
