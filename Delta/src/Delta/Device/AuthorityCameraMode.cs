/*
 * Camera mode for the authority settings screen that leaves the camera untouched. It reports
 * CameraMode.Authority and starts in the Free view type. Every other hook is empty, so the base
 * class's OnDisable does nothing.
 */
using UnityEngine;
using Delta.Cinemachine;
using Delta.Core.Utility;

namespace Delta.Device
{
    /// <summary>
    /// 権限設定画面カメラ
    /// </summary>
    public class AuthorityCameraMode : CameraModeBase
    {
        public override CameraMode Mode
        {
            get { return CameraMode.Authority; }
        }

        #region Override-Function
        void Awake()
        {
            viewType = CameraViewType.Free;
        }

        public override void Initialize(object obj = null)
        {
        }

        public override void OnChangeCameraMode()
        {

        }

        public override void CameraModeUpdate(bool onGui)
        {
            // Runs each update, so any zoomIn or zoomOut flag set by other code is cleared before
            // it can act.
            ZoomUpdate();
        }

        /// <summary>
        /// ズーム操作
        /// </summary>
        private void ZoomUpdate()
        {
            // ズームを未サポート
            zoomIn = false;
            zoomOut = false;
        }

        public override void ChangeViewType(CameraViewType viewType)
        {
        }

        public override void SetControllType()
        {
        }

        public override void ForceCameraLookAt()
        {
        }

        protected override void DisableAllCamera()
        {
        }
        #endregion
    }
}
