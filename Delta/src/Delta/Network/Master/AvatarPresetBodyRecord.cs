using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// mst_avatar_preset_bodyテーブルのレコードクラス
    /// </summary>
    [Table("mst_avatar_preset_body")]
    public class AvatarPresetBodyRecord : IMasterDataRecord
    {
        /// <summary>
        /// mst_avatar_preset_body_id
        /// </summary>
		[Column("mst_avatar_preset_body_id")]
		public int id { get; set; }
        /// <summary>
        /// サムネイル名
        /// </summary>
		public string thumbnail_name { get; set; }
        /// <summary>
        /// 性別
        /// </summary>
		public int gender { get; set; }
        
        /// <summary>
        /// 頭のサイズ
        /// </summary>
		public int head_size { get; set; }
        /// <summary>
        /// 胴回り
        /// </summary>
		public int around_the_chest { get; set; }
        /// <summary>
        /// バスト
        /// </summary>
		public int bust { get; set; }
        /// <summary>
        /// ウエスト
        /// </summary>
		public int waist { get; set; }
        /// <summary>
        /// 腕の長さ
        /// </summary>
		public int arm_length { get; set; }
        /// <summary>
        /// 腕の太さ
        /// </summary>
		public int arm_thickness { get; set; }
        /// <summary>
        /// 胴の高さ
        /// </summary>
		public int torso_length { get; set; }
        /// <summary>
        /// 肩幅
        /// </summary>
		public int sholder_width { get; set; }
        /// <summary>
        /// ヒップ
        /// </summary>
		public int hip_size { get; set; }
        /// <summary>
        /// 骨盤幅
        /// </summary>
		public int pelvic_width { get; set; }
        /// <summary>
        /// 脚の長さ
        /// </summary>
		public int foot_length { get; set; }
        /// <summary>
        /// 脚の太さ
        /// </summary>
		public int foot_thickness { get; set; }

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
            // Builds a single-line dump of the record for logging. arm_thickness appears twice in
            // the output, so a text search on that key finds two matches. The publication dates
            // stay as the raw strings read from the table and are printed unparsed, so an empty or
            // null column shows up as nothing after its label.
            return $"id: {id} thumbnail_name: {thumbnail_name} gender: {gender} head_size: {head_size} around_the_chest: {around_the_chest} bust: {bust} waist: {waist} arm_length: {arm_length} arm_thickness: {arm_thickness} torso_length: {torso_length} sholder_width: {sholder_width} hip_size: {hip_size} pelvic_width: {pelvic_width} foot_length: {foot_length} foot_thickness: {foot_thickness} arm_thickness: {arm_thickness} public_started: {public_started} public_ended: {public_ended}"; 
        }
    }
}
