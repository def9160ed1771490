/*
 * A grid of ticket cells on the pooled grid scroll view, adding a public clear and a lookup of a
 * shown ticket's data by event id.
 */
using NORMEREL.ReuseScroll;

using Delta.Ui.GameMenu;

/// <summary>
/// チケットの選択 スクロール
/// </summary>
public class TicketGridScrollView : GridScrollView<NodeTicket, NodeTicketGridScrollData>
{
    /// <summary>
    /// スクロールビュー消去
    /// </summary>
    public void Clear()
    {
        ClearListView();
    }

    /// <summary>
    /// 指定のイベントIDのチケットのデータ取得(無ければ null)
    /// </summary>
    public NodeTicketGridScrollData GetTargetNodeTicketGridScrollData(int targetEventId)
    {
        // Scans in data order and returns the first match, so the earliest ticket wins when event
        // ids repeat; entries without eventTicketInfo are skipped.
        foreach (var cellInfo in mCellInfoList)
        {
            if (cellInfo.data.eventTicketInfo != null && cellInfo.data.eventTicketInfo.eventId == targetEventId)
            {
                return cellInfo.data;
            }
        }

        return null;
    }
}
