/*
 * Shows avatar cells in a grid scroll view and keeps every data item it has been given in a
 * dictionary keyed by id. From that dictionary the visible list is rebuilt, either sorted by id or
 * filtered to one avatar type. Initialize and AddDatas fill the dictionary, the reset methods
 * replace the visible list from it, and Clear empties both. The type chosen by the most recent
 * type filter is remembered and exposed read-only.
 */
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using NORMEREL.ReuseScroll;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// アバター選択 スクロール
/// </summary>
public class AvatarGridScrollView : GridScrollView<NodeAvatar, NodeAvatarGridScrollData>
{
    /// <summary>
    /// Set only by TypeReset and TypeResetEmptyCheck; it holds the enum's default value until one
    /// of them runs.
    /// </summary>
    PopupAvatarListView.AvatarType currentAvatarType_;
    public PopupAvatarListView.AvatarType currentAvatarType
    {
        get { return currentAvatarType_; }
    }
    private Dictionary<uint, NodeAvatarGridScrollData> mDataDic = new Dictionary<uint, NodeAvatarGridScrollData>();

    /// <summary>
    /// スクロールビュー初期化
    /// </summary>
    /// <param name="_dataList"></param>
    /// <param name="_selectIndex"></param>
    /// <param name="_spType"></param>
    public override void Initialize(List<NodeAvatarGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
    {
        // The dictionary is filled first, so a later sort or type filter can find every item
        // passed here.
        AddDatas(_dataList);
        base.Initialize(_dataList, _selectIndex, _spType);
    }

    /// <summary>
    /// Adds items for later resets without changing the visible list. A repeated id is skipped and
    /// the first item is kept: adding id 4 twice stores only the first.
    /// </summary>
    public void AddDatas(List<NodeAvatarGridScrollData> _dataList)
    {
        // 検索用データの格納
        foreach (NodeAvatarGridScrollData data in _dataList)
        {
            if (!mDataDic.ContainsKey(data.id))
                mDataDic.Add(data.id, data);
        }
    }

    /// <summary>
    /// スクロールビュー消去
    /// </summary>
    public void Clear()
    {
        ClearListView();
        mDataDic.Clear();
    }

    /// <summary>
    /// スクロールの並びを変更  ※Uniqueのみの対応
    /// </summary>
    public void AscendingReset()
    {
        // Keyを基準に昇順で並び変える
        List<uint> order = new List<uint>(mDataDic.Keys);
        // Copies the keys and orders them with the Ascending comparer; each item is then fetched
        // by its key.
        order.Sort(SortAlgolithms.Ascending);

        // 並び替え
        int cnt = order.Count;
        List<NodeAvatarGridScrollData> resetDataList = new List<NodeAvatarGridScrollData>();
        for (int i = 0; i < cnt; i++)
        {
            resetDataList.Add(mDataDic[order[i]]);
        }

        // Index 0 with TOP shows the rebuilt list from its first cell.
        ResetListView(resetDataList, 0, SpecifiedPositionType.TOP);
    }

    /// <summary>
    /// スクロールの並びを変更(Dec) ※Uniqueのみの対応
    /// </summary>
    public void DescendingReset()
    {
        // Keyを基準に降順で並び変える
        List<uint> order = new List<uint>(mDataDic.Keys);
        // Same rebuild as AscendingReset, with the keys ordered by the Descending comparer.
        order.Sort(SortAlgolithms.Descending);

        // 並び替え
        int cnt = order.Count;
        List<NodeAvatarGridScrollData> resetDataList = new List<NodeAvatarGridScrollData>();
        for (int i = 0; i < cnt; i++)
        {
            resetDataList.Add(mDataDic[order[i]]);
        }

        ResetListView(resetDataList, 0, SpecifiedPositionType.TOP);
    }

    /// <summary>
    /// IDを指定しIndexを取得
    /// </summary>
    /// <param name="_id">ID</param>
    private int GetIndexToID(uint _id)
    {
        // IDが一致するデータを探す
        int index = mCellInfoList.Count;
        for (int i = 0; i < index; ++i)
        {
            if (mCellInfoList[i].data.id == _id)
            {
                return i;
            }
        }

        return -1;
    }

    public void TypeReset(PopupAvatarListView.AvatarType avatarType)
    {
        currentAvatarType_ = avatarType;
        // このタイプのみのアバターを抽出する
        List<NodeAvatarGridScrollData> typeDataList = new List<NodeAvatarGridScrollData>();
        // The result follows the dictionary's enumeration order, not the id order.
        foreach (KeyValuePair<uint, NodeAvatarGridScrollData> data in mDataDic)
        {
            if (data.Value.avatarType == avatarType)
            {
                typeDataList.Add(data.Value);
            }
        }
        ResetListView(typeDataList, 0, SpecifiedPositionType.TOP);
    }

    //アバターの存在確認を必要とする（クラッシュ対応）ので戻り値を返すvoidをコピー
    public bool TypeResetEmptyCheck(PopupAvatarListView.AvatarType avatarType)
    {
        // Runs the same filter as TypeReset but also reports whether the chosen type had any
        // avatars.
        currentAvatarType_ = avatarType;
        // このタイプのみのアバターを抽出する
        List<NodeAvatarGridScrollData> typeDataList = new List<NodeAvatarGridScrollData>();
        foreach (KeyValuePair<uint, NodeAvatarGridScrollData> data in mDataDic)
        {
            if (data.Value.avatarType == avatarType)
            {
                typeDataList.Add(data.Value);
            }
        }
        ResetListView(typeDataList, 0, SpecifiedPositionType.TOP);
        // True means no avatar of this type exists. The view has already been reset to an empty
        // list at this point.
        return typeDataList.Count == 0;
    }

	public void NowSelectReset()
	{
        // FindObjectsOfType searches the whole loaded scene for active NodeAvatar components, not
        // only the cells of this view.
        NodeAvatar[] nodes = FindObjectsOfType<NodeAvatar>();

        foreach (NodeAvatar avatarNode in nodes)
		{
            // Only markers that are showing are switched off; ones already hidden are left
            // untouched.
            if(avatarNode.nowSelect.activeSelf)
                avatarNode.nowSelect.SetActive(false);
		}
	}
}
