/*
 * Wraps one purchase history record for the grid, with the click callback that the view sets.
 */
using NORMEREL.ReuseScroll;
using System;

namespace Delta.Ui
{
    [Serializable]
    public class PurchaseHistoryScrollData : GridScrollData
    {
        // データテーブル
        //--------------------
        public PurchaseHistoryData mMaster;
        //--------------------


        // コンストラクタ
        public PurchaseHistoryScrollData(PurchaseHistoryData data)
        {
            mMaster = data;
        }

        public delegate void OnClick(int index, PurchaseHistoryScrollData data);
        /// <summary>
        /// Assigned in the view's Initialize and invoked by the cell after it updates the menu
        /// selection.
        /// </summary>
        public PurchaseHistoryScrollData.OnClick ClickEvent;
    }
}
