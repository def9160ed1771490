/*
 * Wraps one filter entry for the grid and carries the click callback that the view assigns.
 */
using NORMEREL.ReuseScroll;
using System;

namespace Delta.Ui
{
    [Serializable]
    public class FilterScrollData : GridScrollData
    {
        // データテーブル
        //--------------------
        public FilterData.Data mMaster;
        //--------------------


        // コンストラクタ
        public FilterScrollData(FilterData.Data data)
        {
            mMaster = data;
        }

		public delegate void OnClick(int index, FilterScrollData data);
		/// <summary>
		/// Null until the view's Initialize sets it; cells invoke it with a null check.
		/// </summary>
		public FilterScrollData.OnClick ClickEvent;
	}
}
