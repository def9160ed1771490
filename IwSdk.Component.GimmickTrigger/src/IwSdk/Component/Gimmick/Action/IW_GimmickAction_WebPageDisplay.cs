/*
 * Holds the settings of a web page display action: the operation to run, an integer URLAssign, and
 * a viewer flag that is private and can only be read through IsUseViewer.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Operates the receivers' web page displays.
    /// </summary>
    public class IW_GimmickAction_WebPageDisplay : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum Operation
        {
            Toggle,
            Assign,
            Close,
            Next,
            Back,
            ZoomIn,
            ZoomOut,
            Viewer,
            ChangeToViewerMode,
        }

        public Operation OperateAction = Operation.Toggle;
        public int URLAssign = 0;
        /// <summary>
        /// SerializeField lets the editor set and save this private field, while other code can
        /// only read it through IsUseViewer.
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
            return IW_GimmickActionType.WEB_PAGE_DISPLAY;
        }
    }
}
