/*
 * Parses the answers of the two booth purchase-history endpoints. The list answer wraps an array
 * of BoothItem in __dat.items, while the add answer puts the single added BoothItem directly in
 * __dat. Neither container builds a request form.
 */
using System;
using UnityEngine;

namespace Delta.Network.Container
{
	/// <summary>
	/// ブースの購入履歴(/booth/item/list)
	/// </summary>
	public class BoothItemListContainer
	{
		public static BoothItemListResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BoothItemListResponse>(json);
		}
	}

	[Serializable]
	public class BoothItemListResponse : BaseResponse
	{
		public BoothItemListData __dat;
	}

	[Serializable]
	public class BoothItemListData
	{
		public BoothItem[] items;
	}

	/// <summary>
	/// 購入したブースの商品(is_adult は 0 以外で成人向け)
	/// </summary>
	[Serializable]
	public class BoothItem
	{
		public int item_id;
		public int sort_no;
		public int is_adult;
		public string item_image_id;
	}

	/// <summary>
	/// 購入履歴への追加(/booth/item/add)
	/// </summary>
	public class BoothItemAddContainer
	{
		public static BoothItemAddResponse GetResponse(string json)
		{
			return JsonUtility.FromJson<BoothItemAddResponse>(json);
		}
	}

	[Serializable]
	public class BoothItemAddResponse : BaseResponse
	{
		/// <summary>
		/// Unlike the list answer, there is no wrapper object: the item's fields are at the top
		/// level of __dat.
		/// </summary>
		public BoothItem __dat;
	}
}
