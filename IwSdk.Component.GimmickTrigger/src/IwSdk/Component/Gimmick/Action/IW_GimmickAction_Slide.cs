/*
 * Refers to a slide gimmick, null by default, and an IW_Slide.eSLIDE_TYPE value, and reports
 * SET_SLIDE through GetActionType.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns the pages of a slide gimmick.
    /// </summary>
    public class IW_GimmickAction_Slide : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public IW_Slide slideGimmick_ = null;
        /// <summary>
        /// Has no initializer, so it starts at the enum's zero value.
        /// </summary>
        public IW_Slide.eSLIDE_TYPE slideType_;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_SLIDE;
        }
    }
}
