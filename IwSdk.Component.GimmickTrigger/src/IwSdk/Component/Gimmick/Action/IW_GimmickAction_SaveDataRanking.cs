using IwSdk.Common.Constant;
using IwSdk.Component.SaveData;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows a ranking of the world's save data, ranked by points, by who holds the most, or by count.
    /// </summary>
    public class IW_GimmickAction_SaveDataRanking : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum RankingType
        {
            Point,
            Dominant,
            Number,
        }

        public RankingType RankType = RankingType.Point;
        [SerializeField]
        IW_SaveRanking saveDataRanking_ = null;

        //--------------------------------------------------------------
        public IW_SaveRanking GetSaveDataRanking()
        {
            return saveDataRanking_;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SAVE_DATA_RANKING;
        }
    }
}
