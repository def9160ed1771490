using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shifts the shared time of the receivers' schedules (Target: the schedule's title, empty for all) by Offset seconds.
    /// </summary>
    public class IW_GimmickAction_ScheduleOffset : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string Target = "";
        public float Offset = 0f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_TIME_OFFSET;
        }
    }
}
