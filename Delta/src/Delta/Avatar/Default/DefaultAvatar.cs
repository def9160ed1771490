using UnityEngine;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバターの共通定義(アバターのオブジェクトに付ける印のコンポーネントでもある)
	/// </summary>
	public class DefaultAvatar : MonoBehaviour
	{
		/// <summary>
		/// 性別(マスターデータの gender の値。0:女性用 1:男性用)
		/// </summary>
		public enum Gender
		{
			Female = 0,
			Male = 1,
		}

		/// <summary>
		/// 性別ごとの配列の並び(男性、女性の順)
		/// </summary>
		private static readonly Gender[] innerOrder = { Gender.Male, Gender.Female };

		/// <summary>
		/// 性別から内部配列の添字を得る
		/// </summary>
		public static int GetGenderInnerIndex(Gender gender)
		{
			int index = System.Array.IndexOf(innerOrder, gender);
			return index < 0 ? 0 : index;
		}

		/// <summary>
		/// 内部配列の添字から性別を得る
		/// </summary>
		public static Gender GetGenderByIndex(int index)
		{
			if (index < 0 || index >= innerOrder.Length)
			{
				return innerOrder[0];
			}
			return innerOrder[index];
		}
	}
}
