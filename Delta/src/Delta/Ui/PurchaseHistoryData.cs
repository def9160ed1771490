/*
 * Holds the fields of one purchase history item that the cells and sorting read.
 */
namespace Delta.Ui
{
    public class PurchaseHistoryData
    {
        // 購入履歴データ
        public int ID;
        public int SortNo;
        public bool Adult;
        public string item_image_id;
        public string gimmick;
    }

}
