using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows a PDF display full screen.
    /// </summary>
    public class IW_GimmickAction_PDFFullScreenView : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.PDF_FULL_SCREEN;
        }
    }
}
