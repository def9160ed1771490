/*
 * Builds one button cell for each DefaultAvatarScrollData row under the content transform, sends a
 * click back to that row's onSelect delegate, and switches two child marks on each cell.
 * Initialize must run first. The select and attached methods then match cells by mstDataId, so
 * rows that share an id are marked together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Avatar.Default
{
	/// <summary>
	/// デフォルトアバター編集の項目リスト。1行ずつセルを作り、選択中と保存済み(装着中)の印を付ける。
	/// セルのプレハブは Button と名前の Text を持ち、子に選択の印 "Select" と装着の印 "Attached" を置く
	/// </summary>
	public class DefaultAvatarScrollView : MonoBehaviour
	{
		[SerializeField] private Transform content = null;
		[SerializeField] private GameObject cellPrefab = null;

		private const string SELECT_MARK_NAME = "Select";
		private const string ATTACHED_MARK_NAME = "Attached";

		/// <summary>
		/// Holds the handles for each row so its marks can be switched later without searching the
		/// hierarchy again. Either mark is null when the prefab has no child with that name.
		/// </summary>
		private class Cell
		{
			public DefaultAvatarScrollData data;
			public GameObject obj;
			public GameObject selectMark;
			public GameObject attachedMark;
		}

		private readonly List<Cell> cells_ = new List<Cell>();

		/// <summary>
		/// 行を作り直す。selectIndex は元の一覧での位置(data.index)で、その行が見えるようにする
		/// </summary>
		public void Initialize(List<DefaultAvatarScrollData> dataList, int selectIndex)
		{
			// Old rows are cleared before anything else, so a null list or a missing prefab leaves
			// the view empty rather than showing stale rows.
			ClearListView();
			if (dataList == null || cellPrefab == null)
			{
				return;
			}
			var parent = content != null ? content : transform;
			foreach (var data in dataList)
			{
				var obj = Instantiate(cellPrefab, parent);
				var cell = new Cell
				{
					data = data,
					obj = obj,
					selectMark = obj.transform.Find(SELECT_MARK_NAME)?.gameObject,
					attachedMark = obj.transform.Find(ATTACHED_MARK_NAME)?.gameObject,
				};
				var text = obj.GetComponentInChildren<Text>();
				if (text != null)
				{
					text.text = data.name;
				}
				var image = obj.GetComponent<Image>();
				if (image != null)
				{
					image.color = data.color;
				}
				var button = obj.GetComponent<Button>();
				if (button != null)
				{
					var target = data;
					// A click passes the row's own data object, so the handler can read its
					// mstDataId, index and equipment side.
					button.onClick.AddListener(() => target.onSelect?.Invoke(target));
				}
				cell.selectMark?.SetActive(false);
				cell.attachedMark?.SetActive(false);
				cells_.Add(cell);
			}

			// 選択行の位置までスクロールする(先頭が 1、末尾が 0)
			var scrollRect = GetComponent<ScrollRect>();
			// row is the cell's position in this view, found through data.index. With 5 cells and
			// the selected row at position 1, the scroll position is 1 - 1/4 = 0.75. The Count > 1
			// check keeps the divisor above zero.
			int row = cells_.FindIndex(c => c.data.index == selectIndex);
			if (scrollRect != null && row >= 0 && cells_.Count > 1)
			{
				scrollRect.verticalNormalizedPosition = 1f - (float)row / (cells_.Count - 1);
			}
		}

		/// <summary>
		/// その項目だけを選択中にする
		/// </summary>
		public void ApplaySelectByMasterDataId(int mstDataId)
		{
			foreach (var cell in cells_)
			{
				cell.selectMark?.SetActive(cell.data.mstDataId == mstDataId);
			}
		}

		/// <summary>
		/// その項目の選択の印を外す
		/// </summary>
		public void RemoveSelectByMasterDataId(int mstDataId)
		{
			foreach (var cell in cells_)
			{
				if (cell.data.mstDataId == mstDataId)
				{
					cell.selectMark?.SetActive(false);
				}
			}
		}

		/// <summary>
		/// その項目だけに装着中の印を付ける
		/// </summary>
		public void SetAttacheStateByMasterDataId(int mstDataId)
		{
			foreach (var cell in cells_)
			{
				cell.attachedMark?.SetActive(cell.data.mstDataId == mstDataId);
			}
		}

		public void ClearListView()
		{
			foreach (var cell in cells_)
			{
				if (cell.obj != null)
				{
					// Unity's Destroy takes effect at the end of the frame, so the old objects
					// still exist alongside cells built right after this call.
					Destroy(cell.obj);
				}
			}
			cells_.Clear();
		}
	}
}
