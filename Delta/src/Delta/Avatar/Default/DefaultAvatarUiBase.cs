using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバター編集画面の部品(項目リスト、スライダー)の共通の親
	/// </summary>
	public class DefaultAvatarUiBase : MonoBehaviour
	{
		/// <summary>
		/// 画面を閉じるときに表示を片付ける
		/// </summary>
		public virtual void Release()
		{
		}

		/// <summary>
		/// 今の値で表示を描き直す
		/// </summary>
		public virtual void Redraw()
		{
		}
	}
}
