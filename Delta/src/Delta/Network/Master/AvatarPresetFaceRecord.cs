using System.Runtime.Serialization.Formatters.Binary;
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    /// <summary>
    /// mst_avatar_preset_faceテーブルのレコードクラス
    /// </summary>
    [Table("mst_avatar_preset_face")]
    public class AvatarPresetFaceRecord : IMasterDataRecord
    {
        /// <summary>
        /// mst_avatar_preset_face_id
        /// </summary>
		[Column("mst_avatar_preset_face_id")]
		public int id { get; set; }
        /// <summary>
        /// 性別
        /// </summary>
		public int gender { get; set; }
        /// <summary>
        /// サムネイル名
        /// </summary>
		public string thumbnail_name { get; set; }
        
        /// <summary>
        /// エラ下 大きさ
        /// </summary>
		public int lower_chin_size { get; set; }
        /// <summary>
        /// エラ 大きさ
        /// </summary>
		public int chin_size { get; set; }
        /// <summary>
        /// エラ 高さ
        /// </summary>
		public int chin_position { get; set; }
        /// <summary>
        /// ほっぺ 膨らみ
        /// </summary>
		public int cheek_bulge { get; set; }
        /// <summary>
        /// エラ下 突出
        /// </summary>
		public int lower_chin_protrusion { get; set; }
        /// <summary>
        /// エラ下 割れ
        /// </summary>
		public int lower_chin_cracking { get; set; }
        /// <summary>
        /// 眉 高さ
        /// </summary>
		public int eyebrow_height { get; set; }
        /// <summary>
        /// 眉 長さ
        /// </summary>
		public int eyebrow_length { get; set; }
        /// <summary>
        /// 眉 太さ
        /// </summary>
		public int eyebrow_thickness { get; set; }
        /// <summary>
        /// 眉間
        /// </summary>
		public int between_the_eyebrows { get; set; }
        /// <summary>
        /// 眉 傾き
        /// </summary>
		public int eyebrow_angle { get; set; }
        /// <summary>
        /// 目 位置
        /// </summary>
		public int eye_position { get; set; }
        /// <summary>
        /// 目 大きさ
        /// </summary>
		public int eye_size { get; set; }
        /// <summary>
        /// 目間
        /// </summary>
		public int between_eyes { get; set; }
        /// <summary>
        /// 目 縦幅
        /// </summary>
		public int eye_vertical_length { get; set; }
        /// <summary>
        /// 目 横幅
        /// </summary>
		public int eye_horizontal_length { get; set; }
        /// <summary>
        /// 目 目頭下がり
        /// </summary>
		public int inner_corners_of_eyes { get; set; }
        /// <summary>
        /// 瞼 高さ
        /// </summary>
		public int eyelids_height { get; set; }
        /// <summary>
        /// まつ毛 太さ
        /// </summary>
		public int eyelash_thickness { get; set; }
        /// <summary>
        /// 目 上下
        /// </summary>
		public int eye_corner { get; set; }
        /// <summary>
        /// 瞳 大きさ
        /// </summary>
		public int pupil_size { get; set; }
        /// <summary>
        /// 鼻 位置
        /// </summary>
		public int nose_position { get; set; }
        /// <summary>
        /// 鼻 高さ
        /// </summary>
		public int nose_height { get; set; }
        /// <summary>
        /// 鼻 鼻比・鼻根
        /// </summary>
		public int width_of_nose { get; set; }
        /// <summary>
        /// 鼻 鼻翼
        /// </summary>
		public int nose_length { get; set; }
        /// <summary>
        /// 鼻 鼻先 角度
        /// </summary>
		public int nose_tip_angle { get; set; }
        /// <summary>
        /// 鼻 鼻先 大きさ
        /// </summary>
		public int nose_tip_size { get; set; }
        /// <summary>
        /// 口 位置
        /// </summary>
		public int mouth_position { get; set; }
        /// <summary>
        /// 口 突出
        /// </summary>
		public int mouth_protrusion { get; set; }
        /// <summary>
        /// 唇 横幅
        /// </summary>
		public int lip_length { get; set; }
        /// <summary>
        /// 唇 厚さ
        /// </summary>
		public int lip_thickness { get; set; }
        /// <summary>
        /// 口角
        /// </summary>
		public int mouth_corner { get; set; }
        /// <summary>
        /// チークの mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_cheek_id { get; set; }
        /// <summary>
        /// チークの mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_cheek_color_id { get; set; }
        /// <summary>
        /// フェイスペイントの mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_face_paint_id { get; set; }
        /// <summary>
        /// 瞼の mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_eye_shadow_id { get; set; }
        /// <summary>
        /// 瞼の mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_eye_shadow_color_id { get; set; }
        /// <summary>
        /// 唇の mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_lip_id { get; set; }
        /// <summary>
        /// 唇の mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_lip_color_id { get; set; }
        /// <summary>
        /// まつげの mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_eyelash_color_id { get; set; }
        /// <summary>
        /// 眉毛の mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_eyebrow_color_id { get; set; }
        /// <summary>
        /// 瞳の mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_pupil_id { get; set; }
        /// <summary>
        /// 瞳の mst_avatar_parts_color_id
        /// </summary>
		public int mst_avatar_parts_pupil_color_id { get; set; }
        /// <summary>
        /// 髪の mst_avatar_parts_id
        /// </summary>
		public int mst_avatar_parts_hair_id { get; set; }
        /// <summary>
        /// 髪の mst_avatar_parts_color_palette_id
        /// </summary>
		public int mst_avatar_parts_hair_color_palette_id { get; set; }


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
            // Builds a single-line dump of the whole face preset. Some labels differ from the
            // property names: eye_vertical_length prints as "eye_vertical_height" and
            // eye_horizontal_length as "eye_horizontal_width". pupil_size is not printed at all. A
            // search of these logs by property name will therefore miss those values. The parts
            // and colour ids are printed as plain integers; they are only meaningful when looked
            // up in the parts tables they refer to.
            return $"id: {id} gender: {gender} thumbnail_name: {thumbnail_name} lower_chin_size: {lower_chin_size} chin_size: {chin_size} chin_position: {chin_position} cheek_bulge: {cheek_bulge} lower_chin_protrusion: {lower_chin_protrusion} lower_chin_cracking: {lower_chin_cracking} eyebrow_height: {eyebrow_height} eyebrow_length: {eyebrow_length} eyebrow_thickness: {eyebrow_thickness} between_the_eyebrows: {between_the_eyebrows} eyebrow_angle: {eyebrow_angle} eye_position: {eye_position} eye_size: {eye_size} between_eyes: {between_eyes} eye_vertical_height: {eye_vertical_length} eye_horizontal_width: {eye_horizontal_length} inner_corners_of_eyes: {inner_corners_of_eyes} eyelids_height: {eyelids_height} eyelash_thickness: {eyelash_thickness} eye_corner: {eye_corner} nose_position: {nose_position} nose_height: {nose_height} width_of_nose: {width_of_nose} nose_length: {nose_length} nose_tip_angle: {nose_tip_angle} nose_tip_size: {nose_tip_size} mouth_position: {mouth_position} mouth_protrusion: {mouth_protrusion} lip_length: {lip_length} lip_thickness: {lip_thickness} mouth_corner: {mouth_corner} mst_avatar_parts_cheek_id: {mst_avatar_parts_cheek_id} mst_avatar_parts_cheek_color_id: {mst_avatar_parts_cheek_color_id} mst_avatar_parts_face_paint_id: {mst_avatar_parts_face_paint_id} mst_avatar_parts_eye_shadow_id: {mst_avatar_parts_eye_shadow_id} mst_avatar_parts_eye_shadow_color_id: {mst_avatar_parts_eye_shadow_color_id} mst_avatar_parts_lip_id: {mst_avatar_parts_lip_id} mst_avatar_parts_lip_color_id: {mst_avatar_parts_lip_color_id} mst_avatar_parts_eyelash_color_id: {mst_avatar_parts_eyelash_color_id} mst_avatar_parts_eyebrow_color_id: {mst_avatar_parts_eyebrow_color_id} mst_avatar_parts_pupil_id: {mst_avatar_parts_pupil_id} mst_avatar_parts_pupil_color_id: {mst_avatar_parts_pupil_color_id} mst_avatar_parts_hair_id: {mst_avatar_parts_hair_id} mst_avatar_parts_hair_color_palette_id: {mst_avatar_parts_hair_color_palette_id} public_started: {public_started} public_ended: {public_ended}"; 
        }
    }
}
