using Delta.Network.Container;
using NORMEREL.ReuseScroll;
using UnityEngine;

/// <summary>
/// NodeRoomのスクロールのデータ
/// </summary>
public class NodeRoomGridScrollData : GridScrollData
{
    /// <summary>
    /// セルのタップのデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeRoomGridScrollData _data);
    /// <summary>
    /// Invoked with the cell index and this data when the cell is tapped.
    /// </summary>
    public SelectCellDlg mSelectCellDlg;


    /// <summary>
    /// 識別ID ※Uniqueである必要
    /// </summary>
    public uint id { get; set; }

    /// <summary>
    /// RoomInfoのデータ
    /// </summary>
    public RoomInfo RoomInfo { get; set; }
}
