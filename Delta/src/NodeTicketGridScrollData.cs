using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using UnityEngine;

/// <summary>
/// Nodeのスクロールのデータ
/// </summary>
public class NodeTicketGridScrollData : GridScrollData
{
    /// <summary>
    /// セルのタップのデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeTicketGridScrollData _data);
    /// <summary>
    /// Invoked with the cell index and this data when the cell is tapped.
    /// </summary>
    public SelectCellDlg mSelectCellDlg;

    /// <summary>
    /// 識別ID ※Uniqueである必要
    /// </summary>
    public uint id { get; set; }

    /// <summary>
    /// EventTicketTypeの情報
    /// </summary>
    public EventTicketType eventTicketType;

    /// <summary>
    /// EventTicketの情報
    /// </summary>
    public EventTicketInfo eventTicketInfo { get; set; }
}
