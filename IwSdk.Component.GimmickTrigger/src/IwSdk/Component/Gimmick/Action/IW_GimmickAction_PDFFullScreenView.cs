/*
 * Carries a single reference, the PDF display to show full screen, which stays null until one is
 * assigned; the action adds no other data to its base.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows a PDF display full screen.
    /// </summary>
    public class IW_GimmickAction_PDFFullScreenView : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public IW_PDFDisplay PDFDisplay = null;     //全画面表示するPDFディスプレイ

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.PDF_FULL_SCREEN;
        }
    }
}
