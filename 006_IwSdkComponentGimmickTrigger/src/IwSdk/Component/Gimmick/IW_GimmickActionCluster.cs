using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// One action of a gimmick, on a child object of the trigger (IW_GimmickTriggerCluster) that
    /// sets it off; actionType_ names what it does.
    /// </summary>
    public class IW_GimmickActionCluster : MonoBehaviour
    {
        //--------------------------------------------------------------
        public IW_GimmickActionType actionType_ = IW_GimmickActionType.GIMMICK_ACTION_TYPE_NOT_SPECIFIED;

        //--------------------------------------------------------------
        public virtual IW_GimmickActionType GetActionType()
        {
            return actionType_;
        }
    }
}
