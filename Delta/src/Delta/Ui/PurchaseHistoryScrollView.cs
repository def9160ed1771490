/*
 * Shows purchase history items in a recycled grid sorted by SortNo and keeps the selection frames
 * in line with the menu's selected SortNo. Initialize binds each entry's click to this view,
 * sorts, clears the current view, builds the grid and lights the selected cell. After a cell
 * updates the selection, OnIconClick relights the frames from the menu state and then notifies
 * OnIconClickFunc. Update re-lays-out the list whenever the first camera's scaled size changes.
 */
using Delta.Avatar.Emote;
using NORMEREL.ReuseScroll;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui
{
    public class PurchaseHistoryScrollView : GridScrollView<PurchaseHistoryScrollCell, PurchaseHistoryScrollData>
    {
        // イベント
        //------------
        public delegate void OnClickEvent(PurchaseHistoryScrollData data);
        public OnClickEvent OnIconClickFunc { get; set; }

        // データ
        //------------
        private List<PurchaseHistoryScrollData> mDatas = new List<PurchaseHistoryScrollData>();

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
        override public void Initialize(List<PurchaseHistoryScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // Kept by reference, so sorting reorders the caller's list too.
            mDatas = _dataList;

            foreach (PurchaseHistoryScrollData _data in mDatas)
            {
                _data.ClickEvent = new PurchaseHistoryScrollData.OnClick(OnIconClick);
            }

            // ソートをかける
            Sort(-1, false);
            ClearListView();
            base.Initialize(mDatas, _selectIndex, _spType);

            // Runs after the grid is built and affects only the cells present in the scene at that
            // moment.
            this.ItemActiveSelect(GameMenu.MainMenu.Instance.purchaseHistory.selectItem);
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
        private void OnIconClick(int index, PurchaseHistoryScrollData data)
        {
            // Reads the selection that the tapped cell has just written; after a deselect the
            // value is -1, so every frame goes off unless some item's SortNo is -1.
            ItemActiveSelect(GameMenu.MainMenu.Instance.purchaseHistory.selectItem);

            // どのアイテムが選択されたかを知らせる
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
                // Redraws at the given index with the base's default position type.
                ResetListView(mDatas, index);
            }
        }

        /// <summary>
        /// sort 比較関数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int Compare(PurchaseHistoryScrollData a, PurchaseHistoryScrollData b)
        {
            int a_sortno = a.mMaster.SortNo;
            int b_sortno = b.mMaster.SortNo;

            // Ties return 0 and may swap, because List.Sort is not stable.
            return a_sortno.CompareTo(b_sortno);
        }

        // ScrollCell内のIsFrameActiveを全部切る
        public void ItemActiveReset()
        {
            // Searches every active PurchaseHistoryScrollCell in the scene, not only this view's
            // own cells.
            var cells = GameObject.FindObjectsOfType<PurchaseHistoryScrollCell>();

            foreach (var cell in cells)
            {
                if (cell.IsFrameActive)
                {
                    cell.IsFrameActive = false;
                }
            }
        }

        // ScrollCell内IsFrameActiveを特定のcell以外を切る
        public void ItemActiveSelect(int id)
        {
            // All frames are turned off first, so at most the one matching cell below ends up lit
            // by this call.
            ItemActiveReset();

            var cells = GameObject.FindObjectsOfType<PurchaseHistoryScrollCell>();

            foreach (var cell in cells)
            {
                // Matches on SortNo, the same key the cells store as the selection; only the first
                // match is lit.
                if (id == cell.data.mMaster.SortNo)
                {
                    cell.IsFrameActive = true;
                    break;
                }
            }
        }
    }
}
