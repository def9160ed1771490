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
}
