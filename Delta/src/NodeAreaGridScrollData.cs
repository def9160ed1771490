using Delta.Network.Container;
using NORMEREL.ReuseScroll;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Nodeのスクロールのデータ
/// </summary>
public class NodeAreaGridScrollData : GridScrollData
{
    /// <summary>
    /// セルのタップのデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeAreaGridScrollData _data);
    /// <summary>
    /// Invoked with the cell index and this data when the cell is tapped.
    /// </summary>
    public SelectCellDlg mSelectCellDlg;

    /// <summary>
    /// 識別ID ※Uniqueである必要
    /// </summary>
    public uint id { get; set; }

    /// <summary>
    /// エリアの情報
    /// </summary>
    public EventAreaInfo eventAreaInfo { get; set; }

    /// <summary>
    /// ユーザーが持つチケット情報
    /// </summary>
    public EventTicketInfo eventTicketInfo { get; set; }

    /// <summary>
    /// フォルダ管理
    /// </summary>
    public List<NodeAreaGridScrollData> folderDatas = null;

}
