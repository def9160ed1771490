using System;
using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバター編集の項目リストの1行
	/// </summary>
	public class DefaultAvatarScrollData
	{
		public delegate void OnSelect(DefaultAvatarScrollData data);

		/// <summary>
		/// マスターデータのID
		/// </summary>
		public int mstDataId;

		/// <summary>
		/// 表示名
		/// </summary>
		public string name;

		/// <summary>
		/// 元の一覧での位置
		/// </summary>
		public int index;

		/// <summary>
		/// サムネイルの色
		/// </summary>
		public Color color;

		/// <summary>
		/// サムネイル画像名
		/// </summary>
		public string thumbnailName;

		/// <summary>
		/// 左右のある装飾品の左側か、右側か
		/// </summary>
		public bool isLeftEquipment;
		public bool isRightEquipment;

		/// <summary>
		/// 選ばれたとき
		/// </summary>
		public OnSelect onSelect;

		/// <summary>
		/// 選択の強調を外すとき
		/// </summary>
		public Action removeSelectStyle;
	}
}
