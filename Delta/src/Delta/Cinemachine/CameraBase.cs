/*
 * Shared zoom model for the camera wrappers. Each subclass must set defaultFOV from its lens
 * before calling base.Start, which works out how far zoom may narrow the view. CalcFOV then maps a
 * zoomRate from 0 to 1 onto that span.
 */
using UnityEngine;

namespace Delta.Cinemachine
{
    public abstract class CameraBase : MonoBehaviour
    {
        [SerializeField, Range(1, 10)]
        protected float maxZoomLevel;
        [SerializeField, Range(0, 20f)]
        protected float zoomSpeed;

        protected float defaultFOV;

        protected float zoomFOVRange;
        protected float zoomRate;

        // update
        public abstract void UpdateCameraState();
        public abstract void SetLookAt( Transform lookAtObj );
        public abstract void SetFollowTarget( Transform followTarget );
        public float ZoomRate { get { return zoomRate; } }
        public abstract void Zoom( float value );
        public abstract void ZoomIn();
        public abstract void ZoomOut();
        public float ZoomLevel { get { return defaultFOV / CalcFOV(); } }
        
        public enum Mode
        {
            Photo_In,
            Photo_Out
        }

        protected virtual void Start()
        {
            // Example: defaultFOV 60 and maxZoomLevel 4 give a range of 45, so zoomRate 1 yields
            // FOV 15 and ZoomLevel 60/15 = 4.
            zoomFOVRange = defaultFOV - defaultFOV / maxZoomLevel;
        }

        public virtual void LookAt(Transform lookAt)
        {
            transform.LookAt(lookAt);
        }

        protected float CalcFOV()
        {
            return defaultFOV - zoomFOVRange * zoomRate;
        }
    }
}
