/*
 * Camera mode that holds the view still. Its update only discards pending zoom requests, its hooks
 * for initialization, mode change, controls and look-at do nothing, and a view change is accepted
 * only for Fps or Tps. Awake starts it in the Free view.
 */
using UnityEngine;
using Delta.Cinemachine;
using Delta.Core.Utility;
using Delta.Ui.GameMenu;
using Delta.Ui.Common;
using Delta.Network.RealTime;
using Delta.Avatar;
using Delta.VtClient;

namespace Delta.Device
{
    // 視点固定モード
    public class NoMoveCameraMode : CameraModeBase
    {
        // 現在のモード
        public override CameraMode Mode { get { return CameraMode.NoMove; } }

        private void Awake()
        {
            viewType = CameraViewType.Free;
        }

        public override void Initialize(object obj = null)
        { }

        public override void OnChangeCameraMode()
        { }

        public override void CameraModeUpdate(bool onGui)
        {            
            ZoomUpdate();
        }

        private void ZoomUpdate()
        {
            // The zoom flags are cleared without ever being applied.
            zoomIn = false;
            zoomOut = false;
        }

        public override void ChangeViewType(CameraViewType viewType)
        {
            if (viewType != CameraViewType.Fps && viewType != CameraViewType.Tps) return;
            this.viewType = viewType;
        }

        public override void SetControllType()
        { }

        public override void ForceCameraLookAt()
        { }

        protected override void DisableAllCamera()
        { }
    }
}
