using Delta.Avatar.Emote;
using NORMEREL.ReuseScroll;
using System;

namespace Delta.Ui
{
    /// <summary>
    /// Scroll item wrapping one EmoteData row, its bookmark state and its handlers.
    /// </summary>
    [Serializable]
    public class EmoteScrollData : GridScrollData
    {
        // データテーブル
        //--------------------
        public EmoteData mMaster;
        // お気に入り登録
        public bool mIsBookmark;
        //--------------------


        // コンストラクタ
        public EmoteScrollData(EmoteData emote, bool isBookmark)
        {
            mMaster = emote;
            mIsBookmark = isBookmark;
        }

        /// <summary>
        /// The view sets the handlers in Initialize. OnBookmerk returns the bookmark state to show.
        /// </summary>
        public delegate bool OnBookmerk(int index, EmoteScrollData data);
        public EmoteScrollData.OnBookmerk BookmerkEvent;

        public delegate void OnClick(int index, EmoteScrollData data);
        public EmoteScrollData.OnClick ClickEvent;
    }
}
