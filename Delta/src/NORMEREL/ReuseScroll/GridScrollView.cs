/*
 * Lays out one data item per cell in a vertical grid of mFixedCount columns inside a ScrollRect's
 * content, and pools cells so that rebuilding a list reuses the old ones. A rebuild clears the
 * view, which disables the cells and puts them on an unused stack. It then records each item's
 * index and data in mCellInfoList and gives each item a pooled or newly made cell. ResetListSize
 * then computes every cell's center, sizes the content to hold all rows and scrolls the selected
 * cell into view. The selected index and position type are kept so the layout can be redone a
 * frame later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NORMEREL.ReuseScroll
{
    /// <summary>
    /// 縦に流れるグリッドのスクロールビュー。1 行に mFixedCount 個のセルを並べ、データ 1 件に
    /// セルを 1 つ割り当てる。リストを作り直すときは前のセルを使い回す
    /// </summary>
    public abstract class GridScrollView<TCell, TData> : MonoBehaviour
        where TCell : GridScrollCell<TData>
        where TData : GridScrollData
    {
        /// <summary>
        /// 選択したセルの見せ方。TOP は一番上に、FIT は見えていないときだけ見える位置までスクロールする
        /// </summary>
        public enum SpecifiedPositionType
        {
            TOP,
            FIT,
        }

        /// <summary>
        /// データ 1 件の並びの情報
        /// </summary>
        protected class CellInfo
        {
            public int index;
            public TData data;
            public Vector2 position;
        }

        [SerializeField] protected ScrollRect mScrollRect = null;
        [SerializeField] protected TCell mCellPrefab = null;
        [SerializeField] protected RectOffset mPadding = new RectOffset();
        [SerializeField] protected Vector2 mSpacing = Vector2.zero;
        [SerializeField] protected Vector2 mCellSize = new Vector2(100f, 100f);
        /// <summary>1 行のセルの数</summary>
        [SerializeField] protected int mFixedCount = 1;

        /// <summary>データごとのセル(データの順)</summary>
        protected List<TCell> mCellList = new List<TCell>();

        /// <summary>データごとの並びの情報(データの順)</summary>
        protected List<CellInfo> mCellInfoList = new List<CellInfo>();

        /// <summary>使っていないセル</summary>
        private readonly Stack<TCell> mUnusedCells = new Stack<TCell>();

        /// <summary>
        /// Kept so that ResetListEnumerator can redo the layout for the same selection; -1 means no
        /// selection, which scrolls to the top.
        /// </summary>
        private int mSelectIndex = -1;
        private SpecifiedPositionType mSpecifiedType = SpecifiedPositionType.FIT;

        /// <summary>
        /// Null when no ScrollRect is set; the callers then skip content sizing and scrolling, and
        /// no new cells can be made.
        /// </summary>
        private RectTransform Content { get { return mScrollRect ? mScrollRect.content : null; } }

        /// <summary>
        /// データを並べる。_selectIndex のセルが見えるようにスクロールする
        /// </summary>
        public virtual void Initialize(List<TData> _dataList, int _selectIndex = -1, SpecifiedPositionType _specifiedType = SpecifiedPositionType.FIT)
        {
            ResetListView(_dataList, _selectIndex, _specifiedType);
        }

        /// <summary>
        /// データを並べ直す
        /// </summary>
        protected void ResetListView(List<TData> _dataList, int _selectIndex, SpecifiedPositionType _specifiedType = SpecifiedPositionType.FIT)
        {
            // Clearing first returns every current cell to the pool, so the loop below reuses them
            // before making new ones.
            ClearListView();
            mSelectIndex = _selectIndex;
            mSpecifiedType = _specifiedType;

            // A null list leaves the view empty, but the size and scroll are still reset, which
            // puts the content back at the top.
            if (_dataList != null)
            {
                for (int i = 0; i < _dataList.Count; i++)
                {
                    var info = new CellInfo { index = i, data = _dataList[i] };
                    mCellInfoList.Add(info);
                    TCell cell = GetCell();
                    // GetCell returns null when the pool is empty and there is no prefab or
                    // content, so that item gets layout info but no cell.
                    if (cell != null)
                    {
                        cell.UpdateData(i, _dataList[i]);
                        mCellList.Add(cell);
                    }
                }
            }
            ResetListSize(_selectIndex);
        }

        /// <summary>
        /// セルの位置と中身の大きさを今のセルの大きさ・間隔で計算し直し、_selectIndex のセルが見えるようにする
        /// </summary>
        protected void ResetListSize(int _selectIndex)
        {
            // Clamped so that a zero or negative column count lays the cells out as a single
            // column instead of dividing by zero.
            int columns = Mathf.Max(1, mFixedCount);
            for (int i = 0; i < mCellInfoList.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                // Positions are cell centers, measured right and down from the content's top-left.
                // With 3 columns, padding 10, cell 100x100 and spacing 5, item 4 is column 1, row
                // 1: x = 10+105+50 = 165 and y = -(10+105+50) = -165.
                mCellInfoList[i].position = new Vector2(
                    mPadding.left + column * (mCellSize.x + mSpacing.x) + mCellSize.x * 0.5f,
                    -(mPadding.top + row * (mCellSize.y + mSpacing.y) + mCellSize.y * 0.5f));
            }
            for (int i = 0; i < mCellList.Count; i++)
            {
                mCellList[i].position = mCellInfoList[i].position;
                if (mCellList[i].rectTransform)
                {
                    mCellList[i].rectTransform.sizeDelta = mCellSize;
                }
            }

            RectTransform content = Content;
            if (content)
            {
                // Rounds up, so 7 items in 3 columns make 3 rows; the height is then top + bottom
                // + 3*100 + 2*5 with the sizes above.
                int rows = (mCellInfoList.Count + columns - 1) / columns;
                float height = mPadding.top + mPadding.bottom + rows * mCellSize.y + Mathf.Max(0, rows - 1) * mSpacing.y;
                content.sizeDelta = new Vector2(content.sizeDelta.x, height);
            }
            // Scrolling comes after the content height is set, because ScrollTo clamps against
            // that height.
            ScrollTo(_selectIndex, mSpecifiedType);
        }

        /// <summary>
        /// 1 フレーム待ってから(画面の大きさが変わった後に)並びを計算し直す
        /// </summary>
        protected IEnumerator ResetListEnumerator()
        {
            // Waits one frame so the viewport has its new size before the layout and scroll are
            // recomputed.
            yield return null;
            ResetListSize(mSelectIndex);
        }

        /// <summary>
        /// セルをすべて外す(セルは使い回すために取っておく)
        /// </summary>
        public void ClearListView()
        {
            foreach (TCell cell in mCellList)
            {
                if (cell)
                {
                    cell.gameObject.SetActive(false);
                    mUnusedCells.Push(cell);
                }
            }
            mCellList.Clear();
            mCellInfoList.Clear();
        }

        private TCell GetCell()
        {
            // Pooled cells whose objects were destroyed test false and are discarded until a live
            // one turns up.
            while (mUnusedCells.Count > 0)
            {
                TCell unused = mUnusedCells.Pop();
                if (unused)
                {
                    unused.gameObject.SetActive(true);
                    return unused;
                }
            }
            if (mCellPrefab == null || Content == null)
            {
                return null;
            }
            TCell cell = Instantiate(mCellPrefab, Content);
            cell.gameObject.SetActive(true);
            return cell;
        }

        private void ScrollTo(int index, SpecifiedPositionType type)
        {
            RectTransform content = Content;
            if (!content)
            {
                return;
            }
            // An index outside the data, including the -1 default, resets the scroll to the top.
            if (index < 0 || index >= mCellInfoList.Count)
            {
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0f);
                return;
            }

            // The ScrollRect's own rect stands in for a missing viewport.
            RectTransform viewport = mScrollRect.viewport ? mScrollRect.viewport : (RectTransform)mScrollRect.transform;
            float viewHeight = viewport.rect.height;
            float maxScroll = Mathf.Max(0f, content.sizeDelta.y - viewHeight);
            // Turns the stored center back into the distance from the content's top to the cell's
            // top edge; scroll grows as the content moves up.
            float cellTop = -mCellInfoList[index].position.y - mCellSize.y * 0.5f;
            float cellBottom = cellTop + mCellSize.y;
            float scroll = content.anchoredPosition.y;

            // FIT keeps the scroll if the cell is already fully visible. Otherwise it aligns the
            // cell's top or bottom edge with the view. With a view height of 300 at scroll 0, a
            // cell at 400–500 gives a scroll of 200.
            if (type == SpecifiedPositionType.TOP)
            {
                scroll = cellTop;
            }
            else if (cellTop < scroll)
            {
                scroll = cellTop;
            }
            else if (cellBottom > scroll + viewHeight)
            {
                scroll = cellBottom - viewHeight;
            }
            // Clamping stops a cell near the end from scrolling the content past its last row.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, Mathf.Clamp(scroll, 0f, maxScroll));
        }
    }

    /// <summary>
    /// 並べ替えの比較
    /// </summary>
    public static class SortAlgolithms
    {
        /// <summary>小さい順</summary>
        public static int Ascending(uint a, uint b)
        {
            // Matches Comparison<uint>, so it can be passed straight to List<uint>.Sort.
            return a.CompareTo(b);
        }

        /// <summary>大きい順</summary>
        public static int Descending(uint a, uint b)
        {
            return b.CompareTo(a);
        }
    }
}
