/*
 * Wraps a CinemachineVirtualCamera on the same object as a first-person CameraBase, passing
 * targets through to it and writing zoom results into its lens field of view.
 */
using UnityEngine;
using Cinemachine;

namespace Delta.Cinemachine
{
    public class FPSCamera : CameraBase
    {
        CinemachineVirtualCamera virtualCamera;

        protected override void Start()
        {
            virtualCamera = GetComponent<CinemachineVirtualCamera>();
            defaultFOV = virtualCamera.m_Lens.FieldOfView;
            base.Start();
        }

        public override void UpdateCameraState()
        {
            virtualCamera.UpdateCameraState(Vector3.up, 1f);
        }

        public override void SetFollowTarget(Transform followTarget)
        {
            if (virtualCamera == null) return;
            virtualCamera.Follow = followTarget;
        }

        public override void SetLookAt(Transform lookAtObj)
        {
            if (virtualCamera == null) return;
            virtualCamera.LookAt = lookAtObj;
        }

        public override void Zoom(float value)
        {
            if (virtualCamera == null) return;
            // Clamping keeps the FOV between defaultFOV and defaultFOV/maxZoomLevel. ZoomIn and
            // ZoomOut call this each frame, so zoomSpeed 2 at 60 fps moves about 0.033 per frame
            // and crosses the full range in half a second.
            zoomRate = Mathf.Clamp01(value);
            virtualCamera.m_Lens.FieldOfView = CalcFOV();
        }

        public override void ZoomIn()
        {
            Zoom(zoomRate + Time.deltaTime * zoomSpeed);
        }

        public override void ZoomOut()
        {
            Zoom(zoomRate - Time.deltaTime * zoomSpeed);
        }
    }
}
