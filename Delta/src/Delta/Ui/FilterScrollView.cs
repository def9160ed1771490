/*
 * Shows filter entries in a recycled grid sorted by SortNo and lights the frame of the selected
 * filter. Initialize binds each entry's click to this view, sorts, builds the grid and then lights
 * the frame for the menu's selected filter. A tap turns every frame off before notifying
 * OnIconClickFunc, and the tapped cell then relights its own frame. Update re-lays-out the list
 * whenever the first camera's scaled size changes.
 */
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using NORMEREL.ReuseScroll;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui
{
    public class FilterScrollView : GridScrollView<FilterScrollCell, FilterScrollData>
    {
        // イベント
        //------------
        public delegate void OnClickEvent(FilterScrollData data);
        public OnClickEvent OnIconClickFunc { get; set; }

        // データ
        //------------
        private List<FilterScrollData> mDatas = new List<FilterScrollData>();

        // 変数
        //------------
        private Vector2 prevSize_;

        //----------------------------------------------

        void Update()
        {
            // 画面サイズの変更を取得
            Vector2 currentSize = new Vector2(Camera.allCameras[0].scaledPixelWidth, Camera.allCameras[0].scaledPixelHeight);

            // 画面サイズが変わっていれば
            if (currentSize != prevSize_)
            {
                // Stored first so the reset coroutine starts once per size change.
                prevSize_ = currentSize;

                // リストの位置を調整
                StartCoroutine(ResetListEnumerator());
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="_dataList">表示データ</param>
        /// <param name="_selectIndex">最初に選択しているデータ</param>
        /// <param name="_spType">中央取得タイプ</param>
        override public void Initialize(List<FilterScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // Kept by reference, so sorting reorders the caller's list too.
            mDatas = _dataList;

            foreach (FilterScrollData _data in mDatas)
            {
                _data.ClickEvent = new FilterScrollData.OnClick(OnIconClick);
            }

            // ソートをかける
            Sort(-1, false);

            base.Initialize(mDatas, _selectIndex, _spType);

            // Runs after the grid is built and affects only the cells present in the scene at that
            // moment.
            this.FilterActiveSelect(GameMenu.MainMenu.Instance.Filter.selectFilter);
        }

        /// <summary>
        /// ドラック移動
        /// </summary>
        /// <param name="eventData"></param>
        public void OnScroll(PointerEventData eventData)
        {
            mScrollRect?.OnScroll(eventData);
        }

        // アイコン押下
        private void OnIconClick(int index, FilterScrollData data)
        {
            FilterActiveReset();

            // どのフィルターが選択されたかを知らせる
            OnIconClickFunc?.Invoke(data);
        }

        /// <summary>
        /// ソート
        /// </summary>
        public void Sort(int index = -1, bool isViewUpdate = true)
        {
            mDatas.Sort(Compare);

            // ビュー更新を行う場合
            if (isViewUpdate)
            {
                // Redraws at the passed index using the base's default position type, unlike the
                // emote view, which always jumps to the top.
                ResetListView(mDatas, index);
            }
        }

        /// <summary>
        /// sort 比較関数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int Compare(FilterScrollData a, FilterScrollData b)
        {
            int a_sortno = a.mMaster.SortNo;
            int b_sortno = b.mMaster.SortNo;

            // Plain SortNo order; ties return 0 and may swap, because List.Sort is not stable.
            return a_sortno.CompareTo(b_sortno);
        }

        // ScrollCell内のIsFrameActiveを全部切る
        public void FilterActiveReset()
        {
            // Searches every active FilterScrollCell in the scene, not only this view's own cells.
            var cells = GameObject.FindObjectsOfType<FilterScrollCell>();

            foreach (var cell in cells)
            {
                if (cell.IsFrameActive)
                {
                    cell.IsFrameActive = false;
                }
            }
        }

        // ScrollCell内IsFrameActiveを特定のcell以外を切る
        public void FilterActiveSelect(int id)
        {
            FilterActiveReset();

            var cells = GameObject.FindObjectsOfType<FilterScrollCell>();

            foreach (var cell in cells)
            {
                // Only the first cell holding the ID is lit; if no cell holds it, every frame
                // stays off.
                if (id == cell.data.mMaster.ID)
                {
                    cell.IsFrameActive = true;
                    break;
                }
            }
        }
    }
}
