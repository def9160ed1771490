/*
 * Keeps the area cells of a grid scroll view plus a dictionary of their data keyed by id, so the
 * list can be rebuilt in another order or searched by room. Initialize fills the dictionary before
 * passing the same list to the base view. The two reset methods rebuild the visible list from the
 * dictionary alone. Clear empties the view and the dictionary together, which keeps the two in
 * step for the next Initialize.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Delta.Ui.GameMenu;
using Delta.Network.Container;

using NORMEREL.ReuseScroll;

/// <summary>
/// エリアの選択 スクロール
/// </summary>
public class AreaGridScrollView : GridScrollView<NodeArea, NodeAreaGridScrollData>
{
    /// <summary>
    /// イベントエリアフィルター
    /// </summary>
    public enum Area
    {
        /// <summary>
        /// MAX follows the real values, so its value, 3, equals their count.
        /// </summary>
        All = 0,
        Available,
        None,

        MAX,
    }

    /// <summary>
    /// As in Area, MAX is 3, the number of values before it.
    /// </summary>
    public enum EventOpenTime
    {
        All = 0,
        Opened,
        Close,

        MAX,
    }

    /// <summary>
    /// Values step by 5 from 10 to 40. MAX is 45, one step past CirclePlus, and not a count of the
    /// members.
    /// </summary>
    public enum PublishingSettings
    {
        Invite = 10,
        InvitePlus = 15,
        Friend = 20,
        FriendPlus = 25,
        All = 30,
        Circle = 35,
        CirclePlus = 40,

        MAX = 45
    }

    const int roomCategoryMax = 3;
    /// <summary>
    /// Category1 is 0, so CategoryN has the value N-1 and MAX is 26, the number of categories.
    /// </summary>
    public enum EventCategory
    {
        Category1 = 0,
        Category2,
        Category3,
        Category4,
        Category5,
        Category6,
        Category7,
        Category8,
        Category9,
        Category10,
        Category11,
        Category12,
        Category13,
        Category14,
        Category15,
        Category16,
        Category17,
        Category18,
        Category19,
        Category20,
        Category21,
        Category22,
        Category23,
        Category24,
        Category25,
        Category26,

        MAX
    }

    private Dictionary<uint, NodeAreaGridScrollData> mDataDic = new Dictionary<uint, NodeAreaGridScrollData>();

    /// <summary>
    /// スクロールビュー初期化
    /// </summary>
    /// <param name="_dataList"></param>
    /// <param name="_selectIndex"></param>
    /// <param name="_spType"></param>
    public override void Initialize(List<NodeAreaGridScrollData> _dataList, int _selectIndex = -1, SpecifiedPositionType _spType = SpecifiedPositionType.FIT)
    {
        // 検索用データの格納
        foreach (NodeAreaGridScrollData data in _dataList)
        {
            // Dictionary.Add throws ArgumentException on a repeated id. Every id in _dataList must
            // therefore be unique, and calling Initialize again without Clear fails on the first
            // id that is already stored.
            mDataDic.Add(data.id, data);
        }

        // The base view receives the list in the caller's order; the dictionary is used only for
        // lookup and for later reordering.
        base.Initialize(_dataList, _selectIndex, _spType);
    }

    /// <summary>
    /// スクロールビュー消去
    /// </summary>
    public void Clear()
    {
        ClearListView();
        // Both stores are emptied, so the next Initialize can add the same ids again without a
        // collision.
        mDataDic.Clear();
    }

    /// <summary>
    /// スクロールの並びを変更  ※Uniqueのみの対応
    /// </summary>
    public void AscendingReset()
    {
        // Only the keys are sorted; each entry is then fetched by its key, so every lookup
        // succeeds.
        List<uint> order = new List<uint>(mDataDic.Keys);
        order.Sort(SortAlgolithms.Ascending);

        int cnt = order.Count;
        List<NodeAreaGridScrollData> resetDataList = new List<NodeAreaGridScrollData>();
        for (int i = 0; i < cnt; i++)
        {
            resetDataList.Add(mDataDic[order[i]]);
        }

        // Index 0 with TOP makes the rebuilt list open at its first cell. For example, ids 7, 2
        // and 5 ordered by the comparer as 2, 5, 7 show the data for 2, 5 and 7 from the top.
        ResetListView(resetDataList, 0, SpecifiedPositionType.TOP);
    }

    /// <summary>
    /// スクロールの並びを変更(Dec) ※Uniqueのみの対応
    /// </summary>
    public void DescendingReset()
    {
        List<uint> order = new List<uint>(mDataDic.Keys);
        // Same rebuild as AscendingReset, but the keys are ordered with the Descending comparer.
        order.Sort(SortAlgolithms.Descending);

        int cnt = order.Count;
        List<NodeAreaGridScrollData> resetDataList = new List<NodeAreaGridScrollData>();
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


    /// <summary>
    /// Scans every entry without stopping early. If several areas share the roomUuid, the one
    /// enumerated last is returned; if none match, or the dictionary is empty, the result is null.
    /// </summary>
    public NodeAreaGridScrollData GetTargetNodeAreaGridScrollData(string targetRoomUuid)
    {
        NodeAreaGridScrollData targetData = null;

        foreach (var data in mDataDic)
        {
            if (data.Value.eventAreaInfo.roomUuid == targetRoomUuid)
            {
                targetData = data.Value;
            }
        }

        return targetData;
    }

    /// <summary>
    /// カテゴリー:エリアCategory列挙体が示すカテゴリと一致しているか確認
    /// </summary>
    private bool CheckCategory(int[] category)
    {
        if (category == null)
        {
            return false;
        }

        for (int i = 0; i < roomCategoryMax; i++)
        {
            EventCategory selectCategory = (EventCategory)System.Enum.ToObject(typeof(EventCategory), category[i]);
        }

        return false;
    }

    /// <summary>
    /// カテゴリーで絞り込んだ一覧に変更
    /// </summary>
    public void CategoryEvents()
    {
        List<NodeAreaGridScrollData> categoryDataList = new List<NodeAreaGridScrollData>();

        ResetListView(categoryDataList, 0, SpecifiedPositionType.TOP);
    }
}
