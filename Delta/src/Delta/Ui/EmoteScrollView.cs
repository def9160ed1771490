/*
 * Shows emote entries in a recycled, sorted grid and routes each entry's bookmark and click
 * callbacks back through this view. Initialize keeps the list, binds the callbacks, sorts without
 * redrawing and then has the base grid build the list; later sorts redraw from the top. Compare
 * puts bookmarked entries first and, while the avatar is on a chair, moves entries that cannot be
 * used on a chair to the back. Update polls MoveManager's chair state and the first camera's
 * scaled pixel size every frame. It re-sorts when the chair state flips and re-lays-out the list
 * when the size changes.
 */
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Core.Asset_Bundle;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Device;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Sound;
using NORMEREL.ReuseScroll;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Delta.Ui
{
    public class EmoteScrollView : GridScrollView<EmoteScrollCell, EmoteScrollData>
    {
        // イベント
        //------------
        public delegate bool OnBookmarkEvent(bool isBookmark, EmoteScrollData data);
        /// <summary>
        /// Called with the bookmark state the entry would change to, before it is applied; true
        /// accepts the toggle and false leaves the entry as it was.
        /// </summary>
        public OnBookmarkEvent OnBookmarkFunc { get; set; }

        public delegate void OnClickEvent(EmoteScrollData data);
        public OnClickEvent OnIconClickFunc { get; set; }

        // データ
        //------------
        private List<EmoteScrollData> mDatas = new List<EmoteScrollData>();
        
        // 変数
        //------------
        private Vector2 prevSize_;
        /// <summary>
        /// Chair state as last handled; comparing it with MoveManager.Instance.OnChair turns the
        /// per-frame poll into one re-sort per change.
        /// </summary>
        private bool isonce;

        /// <summary>
        /// Added to the SortNo of bookmarked entries so they rank first: bookmarked SortNo 50
        /// compares as -9950, ahead of unbookmarked SortNo 10.
        /// </summary>
        private const int BOOKMARK_WEIGHT = -10000;
        /// <summary>
        /// Added only while sitting, to entries not usable on a chair: SortNo 5 becomes 20005 and
        /// falls behind a chair-usable 300; if it is also bookmarked, 5 - 10000 + 20000 = 10005.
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
            if (mDatas == null)
            {
                return;
            }

            if (MoveManager.Instance.OnChair == true && isonce == false)
            {
                // 椅子に上がった
                isonce = true;
                // Compare reads OnChair itself, so sorting after the flag flips is what moves
                // chair-usable emotes forward; the view is then rebuilt from index 0 at the top.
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
                // Stored before the coroutine starts so a resize triggers one reset, not one per
                // frame; the field starts at (0,0), so the first frame with a nonzero camera size
                // also resets.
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
        override public void Initialize(List<EmoteScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
        {
            // Kept by reference, so the sorts below reorder the caller's list as well.
            mDatas = _dataList;

            foreach (var data in mDatas)
            {
                // Each entry calls back into this view, where bookmark and click handling is
                // resolved.
                data.BookmerkEvent = new EmoteScrollData.OnBookmerk(OnBookmark);
                data.ClickEvent = new EmoteScrollData.OnClick(OnIconClick);
            }

            // ソートをかける
            Sort(-1, false);

            // The list is already sorted at this point, so the base grid is built once in its
            // final order.
            base.Initialize(mDatas, _selectIndex, _spType);
        }

        public void ReCellSizeSet(Vector2 _cell)
        {
            // A zero component keeps the current size on that axis: passing (0, 120) changes only
            // the height.
            var lcs = _cell.x != 0 ? _cell.x : mCellSize.x;
            var vcs = _cell.y != 0 ? _cell.y : mCellSize.y;
            mCellSize = new Vector2(lcs, vcs);
            ResetListView(mDatas, 0, SpecifiedPositionType.FIT);
            this.ResetListSize(0);
        }


        /// <summary>
        /// イベント
        /// </summary>
        /// <param name="eventData"></param>
        public void OnScroll(PointerEventData eventData)
        {
            // Forwards scroll events to the scroll rect, or does nothing when none is set.
            mScrollRect?.OnScroll(eventData);
        }

        // +ボタン押下
        private bool OnBookmark(int index, EmoteScrollData data)
        {
                // With no handler set, the method returns true and changes nothing.
                if (OnBookmarkFunc == null)
            {
                return true;
            }

            // タグの押されていない状態にするためreverseしたものを渡す
            var reverse = !data.mIsBookmark;
            // On acceptance it plays the sound, stores the new state, re-sorts, refreshes the menu
            // shortcuts and returns false.
            if (OnBookmarkFunc(reverse, data))
            {
                IWAudioManager.Instance.PlaySound("se_common_ok");
                data.mIsBookmark = reverse;

                // Re-sorting with a redraw moves the entry into or out of the bookmarked group at
                // the top of the list.
                this.Sort(index);

                if (GameMenu.MainMenu.HasInstance)
                {
                    // ショートカット更新
                    GameMenu.MainMenu.Instance.Emote.ShortcutUpdate();
                }

                return false;
            }

            // The toggle was rejected, so the unchanged bookmark state is returned.
            return data.mIsBookmark;
        }

        // アイコン押下
        private void OnIconClick(int index, EmoteScrollData data)
        {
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
                ResetListView(mDatas, 0, SpecifiedPositionType.TOP);
            }
        }

        /// <summary>
        /// sort 比較関数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static int Compare(EmoteScrollData a, EmoteScrollData b)
        {
            int a_sortno = a.mMaster.SortNo;
            int b_sortno = b.mMaster.SortNo;

            // お気に入り登録しているなら、上位に持っていく
            if (a.mIsBookmark)
            {
                a_sortno += BOOKMARK_WEIGHT;
            }
            if (b.mIsBookmark)
            {
                b_sortno += BOOKMARK_WEIGHT;
            }

            // もしその椅子option使えるならOnchair 下位に持っていく
            if (MoveManager.Instance != null && MoveManager.Instance.OnChair)
            {
                if (false == a.mMaster.isOnChair)
                {
                    a_sortno += ONCHAIR_WEIGHT;
                }

                if (false == b.mMaster.isOnChair)
                {
                    b_sortno += ONCHAIR_WEIGHT;
                }
            }

            // Equal adjusted numbers compare as 0, and List.Sort is not stable, so such entries
            // can swap places between sorts.
            return a_sortno.CompareTo(b_sortno);
        }
    }
}
