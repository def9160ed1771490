using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Starts an OnTimer trigger of the receivers' gimmicks now; timerIndex_ picks the trigger among
    /// the gimmick's OnTimer triggers.
    /// </summary>
    public class IW_GimmickAction_OnTimer : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public short timerIndex_ = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ACTION_ON_TIMER;
        }
    }
}
