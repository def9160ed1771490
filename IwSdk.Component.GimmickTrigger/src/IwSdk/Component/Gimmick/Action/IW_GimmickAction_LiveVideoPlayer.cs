using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Marks the time the receivers' live stream players were operated.
    /// </summary>
    public class IW_GimmickAction_LiveVideoPlayer : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_LIVEVIDEO_PLAYER;
        }
    }
}
