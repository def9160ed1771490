/*
 * Carries only data for one flag store change: the operation, the kind and slot of the value, and
 * one operand field for each value kind.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Trigger.ValueCheck;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes one value (TargetAssign, of TargetType) in the receivers' flag store.
    /// </summary>
    public class IW_GimmickAction_FlagStore : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum OperateType
        {
            Set,
            Add,
            Sub,
            Or,
            And,
            Switch,
        }

        /// <summary>
        /// The six operations are numbered Set 0 through Switch 5 in order, and that number is what
        /// Unity serializes for this field.
        /// </summary>
        public OperateType Operate = OperateType.Set;
        public IW_ValueCheckBase.CheckTarget TargetType = IW_ValueCheckBase.CheckTarget.Int;
        public int TargetAssign = 0;
        public int IntValue = 0;
        public float FloatValue = 0f;
        public string StringValue = "";

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_FLAG_STORET;
        }
    }
}
