/*
 * Shows pose entries in a recycled grid ordered by SortNo and, while the avatar sits, moves
 * entries that cannot be used on a chair to the back. Initialize binds each entry's click to this
 * view, sorts without redrawing and builds the grid. Update polls the chair state and the first
 * camera's scaled size every frame. It re-sorts and redraws from the top on each chair change and
 * re-lays-out the list on each size change. Taps are relayed to OnIconClickFunc.
 */
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using Delta.Device;
using NORMEREL.ReuseScroll;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Delta.Ui
{
    public class PoseScrollView : GridScrollView<PoseScrollCell, PoseScrollData>
    {
        // イベント
        //------------
        public delegate void OnClickEvent(PoseScrollData data);
        public OnClickEvent OnIconClickFunc { get; set; }

        // データ
        //------------
        private List<PoseScrollData> mDatas = new List<PoseScrollData>();

        // 変数
        //------------
        private Vector2 prevSize_;
        /// <summary>
        /// Chair state as last handled, so each sit or stand triggers one re-sort rather than one
        /// per frame.
        /// </summary>
        private bool isonce;

        /// <summary>
        /// While sitting, SortNo 30 on a non-chair pose becomes 20030 and falls behind a
        /// chair-usable pose with SortNo 500; off the chair no weight is added.
        /// </summary>
        private const int ONCHAIR_WEIGHT = 20000;
        //----------------------------------------------

        void Update()
        {
            if (MoveManager.Instance == null)
            {
                return;
            }

            // マスターデータができていなければ抜ける(バックエンドからのマスターデータ取得前に2回目のUpdateでmasterdataがnullによるエラーを防ぐため)
            if (this.mDatas == null)
            {
                return;
            }

            if (MoveManager.Instance.OnChair == true && isonce == false)
            {
                // 椅子に上がった
                isonce = true;
                // The sort has to follow the flag change because Compare reads OnChair directly.
                mDatas.Sort(Compare);
                ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
            }
            else if (MoveManager.Instance.OnChair == false && isonce == true)
            {
                // 椅子から降りた
                isonce = false;
                mDatas.Sort(Compare);
                ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
            }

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
        override public void Initialize(List<PoseScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // Kept by reference, so sorting reorders the caller's list too.
            mDatas = _dataList;

            foreach (var _data in mDatas)
            {
                _data.ClickEvent = new PoseScrollData.OnClick(OnIconClick);
            }

            // ソートをかける
            Sort(-1, false);

            // Sorted before this call, so the grid is built once in its final order.
            base.Initialize(mDatas, _selectIndex, _spType);
        }

        /// <summary>
        /// ドラック移動
        /// </summary>
        /// <param name="eventData"></param>
        public void OnScroll(PointerEventData eventData)
        {
            // Forwards scroll events to the scroll rect, or does nothing when none is set.
            mScrollRect?.OnScroll(eventData);
        }

        // アイコン押下
        private void OnIconClick(int index, PoseScrollData data)
        {
            // どのポーズが選択されたかを知らせる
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
                // Redraws at the given index with the base's default position, unlike the chair
                // change in Update, which jumps to the top.
                ResetListView(mDatas, index);
            }
        }

        /// <summary>
        /// sort 比較関数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int Compare(PoseScrollData a, PoseScrollData b)
        {
            int a_sortno = a.mMaster.SortNo;
            int b_sortno = b.mMaster.SortNo;

            // もしその椅子option使えるならOnchair 下位に持っていく
            if (MoveManager.Instance != null && MoveManager.Instance.OnChair)
            {
                // Only entries not usable on a chair get the weight, and only while sitting; off
                // the chair the order is plain SortNo.
                if (false == a.mMaster.isOnChair)
                {
                    a_sortno += ONCHAIR_WEIGHT;
                }

                if (false == b.mMaster.isOnChair)
                {
                    b_sortno += ONCHAIR_WEIGHT;
                }
            }

            // Ties return 0 and may swap, because List.Sort is not stable.
            return a_sortno.CompareTo(b_sortno);
        }
    }
}
