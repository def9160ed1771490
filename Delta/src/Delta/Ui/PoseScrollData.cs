/*
 * Wraps one emote record as a pose entry for the grid and carries the click callback that the view
 * sets.
 */
using Delta.Avatar.Emote;
using NORMEREL.ReuseScroll;
using System;

namespace Delta.Ui
{
    [Serializable]
    public class PoseScrollData : GridScrollData
    {
        // データテーブル
        //--------------------
        public EmoteData mMaster;
        //--------------------


        // コンストラクタ
        public PoseScrollData(EmoteData emote)
        {
            mMaster = emote;
        }

		public delegate void OnClick(int index, PoseScrollData data);
		/// <summary>
		/// Null until the view assigns it; cells invoke it with a null check.
		/// </summary>
		public PoseScrollData.OnClick ClickEvent;
	}
}
