/*
 * Holds one avatar cell's data: the id that AvatarGridScrollView uses as its dictionary key, the
 * avatar type its type filter compares, avatar and character model details, and a tap callback.
 */
using Delta.Network.Container;
using Caldatra.VroidSdk.Api.DataModel;
using NORMEREL.ReuseScroll;

using Delta.Ui.GameMenu;

/// <summary>
/// NodeAvatarのスクロールのデータ
/// </summary>
public class NodeAvatarGridScrollData : GridScrollData
{
    /// <summary>
    /// セルのタップのデリゲート
    /// </summary>
    public delegate void SelectCellDlg(int _index, NodeAvatarGridScrollData _data);
    public SelectCellDlg  mSelectCellDlg;

    public PopupAvatarListView.AvatarType avatarType;

    /// <summary>
    /// 識別ID ※Uniqueである必要
    /// </summary>
    public uint id { get; set; }

    /// <summary>
    /// アバター情報
    /// </summary>
    public AvatarInfo avatarInfo { get; set; }

    /// <summary>
    /// Starts true for each new instance.
    /// </summary>
    public bool available = true;

    public CharacterModel characterModel;
    public CharacterModelProperty characterModelProperty;
}
