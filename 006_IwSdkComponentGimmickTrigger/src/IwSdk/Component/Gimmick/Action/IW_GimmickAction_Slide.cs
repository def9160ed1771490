using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns the pages of a slide gimmick.
    /// </summary>
    public class IW_GimmickAction_Slide : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_SLIDE;
        }
    }
}
