/*
 * Holds the settings of a PDF display action as public fields, except the viewer choice, which is
 * private and reached only through IsUseViewer.
 */
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows a PDF (ListId, Page) on the receivers' PDF displays.
    /// </summary>
    public class IW_GimmickAction_PDFDisplay : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public int ListId = -1;
        public int Page = 0;
        public IW_PDFDisplay.Operation Operation = IW_PDFDisplay.Operation.Display;
        /// <summary>
        /// Private but serialized, so Unity still saves the value and shows it in the Inspector,
        /// while other code can only read it through IsUseViewer and never change it.
        /// </summary>
        [SerializeField]
        bool useViewer_ = false;

        //--------------------------------------------------------------
        public bool IsUseViewer()
        {
            return useViewer_;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.PDF_DISPLAY;
        }
    }
}
