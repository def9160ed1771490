/*
 * Marks a gimmick action as object destruction; the class adds no fields, so all of its data comes
 * from the IW_GimmickActionCluster base.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Destroys the receivers.
    /// </summary>
    public class IW_GimmickAction_ObjectDestroy : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.DESTORY_OBJECT;
        }
    }
}
