using IwSdk.Component.Gimmick.Avatar;
using UnityEngine;

namespace Delta.Avatar
{
	/// <summary>
	/// 自分のアバターの情報(モデルと制御用コンポーネント)
	/// </summary>
	public class AvatarInfomation
	{
		/// <summary>
		/// アバターのモデル
		/// </summary>
		public GameObject Avatar { get; set; }

		/// <summary>
		/// アバターの制御用パラメーター
		/// </summary>
		public AvatarParameter AvatarParameter { get; set; }

		/// <summary>
		/// ワールド側から見たアバターの設定
		/// </summary>
		public IW_AvatarCustom AvatarCustom { get; set; }
	}
}
