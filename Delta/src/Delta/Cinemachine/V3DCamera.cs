/*
 * Variant of the FreeLook camera that sets all three orbit heights to 0, so the rigs differ only
 * in radius. Setup mirrors TPSCamera: Start caches the FreeLook and the lens FOV before
 * base.Start, Initialize can aim it at a GameObject, and LateUpdate keeps a last-frame position
 * for SetPrevPos. Its vertical axis resets to 0 rather than 0.5, and AddInputValueY allows
 * relative tilt.
 */
using UnityEngine;
using Cinemachine;
using Delta;
using Delta.Cinemachine;

namespace Delta.Cinemachine
{
    public class V3DCamera : CameraBase
    {
        public enum RigType
        {
            Top,
            Middle,
            Bottom,
        }

        CinemachineFreeLook virtualCamera;

        Vector3 prevPos;
        /// <summary> カメラ半径 </summary>
        float radius_;
        public float radius
        {
            get { return radius_; }
            set
            {
                // Same 4:7:8 scaling as TPSCamera: radius 16 gives orbit radii 8, 14 and 16, and
                // negative values become 0. This needs Start to have run, as there is no null
                // guard.
                radius_ = Mathf.Max(0, value);
                float base_ = 8f;
                virtualCamera.m_Orbits[(int)RigType.Top]
                    .m_Radius = 4f / base_ * radius_;
                virtualCamera.m_Orbits[(int)RigType.Middle]
                    .m_Radius = 7f / base_ * radius_;
                virtualCamera.m_Orbits[(int)RigType.Bottom]
                    .m_Radius = 8f / base_ * radius_;
            }
        }

        protected override void Start()
        {
            Debug.Log("V3DC Start");
            virtualCamera = GetComponent<CinemachineFreeLook>();
            defaultFOV = virtualCamera.m_Lens.FieldOfView;
            prevPos = transform.position;

            // With every height at 0, a blend between rigs can only change the orbit radius, not
            // the camera height.
            virtualCamera.m_Orbits[(int)RigType.Top]
                .m_Height = 0;
            virtualCamera.m_Orbits[(int)RigType.Middle]
                .m_Height = 0f;
            virtualCamera.m_Orbits[(int)RigType.Bottom]
                .m_Height = 0f;

            base.Start();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(object obj = null)
        {
            // Does nothing for null. Any other argument must be a GameObject or the cast throws
            // InvalidCastException; its transform becomes the FreeLook look-at target.
            if (obj == null)
            {
                return;
            }

            SetLookAt(((GameObject)obj).transform);
        }

        private void LateUpdate()
        {
            // Snapshot taken after Update so SetPrevPos can put the camera back where it ended the
            // previous frame.
            prevPos = transform.position;
        }

        public override void UpdateCameraState()
        {
            virtualCamera.UpdateCameraState(Vector3.up, 1f);
        }

        public void SetPrevPos()
        {
            transform.position = prevPos;
        }

        public void SetInputAxisName( string xaxisName,
            string yaxisName )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_XAxis.m_InputAxisName = xaxisName;
            virtualCamera.m_YAxis.m_InputAxisName = yaxisName;
            // Zeroes any injected value so the renamed axes start from rest.
            UpdateInputValue( Vector2.zero );
        }

        public void UpdateInputValue( Vector2 value )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_XAxis.m_InputAxisValue = value.x;
            virtualCamera.m_YAxis.m_InputAxisValue = value.y;
        }

        public override void SetLookAt( Transform lookAtObj )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_LookAt = lookAtObj;
        }

        public override void LookAt(Transform lookAt)
        {
            // Rotates the transform, then forces the FreeLook to recompute from it at once.
            base.LookAt(lookAt);

            // 上下視点移動入力を捨て角度を再計算
            virtualCamera.UpdateCameraState(Vector3.up, 1f);
        }

        public override void SetFollowTarget( Transform followTarget )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_Follow = followTarget;
        }

        /// <summary>
        /// roll値とtilt値のリセット
        /// </summary>
        public void ResetInputValue()
        {
            if( virtualCamera == null ) return;

            // Both axes go to 0, unlike TPSCamera, which centres tilt at 0.5; a Y value of 0 is
            // the bottom end of the FreeLook vertical range.
            virtualCamera.m_XAxis.Value = 0;
            virtualCamera.m_YAxis.Value = 0;
        }

        /// <summary>
        /// roll値のリセット
        /// </summary>
        public void ResetInputValueX()
        {
            if( virtualCamera == null ) return;

            virtualCamera.m_XAxis.Value = 0;
        }

        /// <summary>
        /// roll値の加算
        /// </summary>
        /// <param name="add">加算値</param>
        public void AddInputValueX( float add )
        { 
            if( virtualCamera == null ) return;

            virtualCamera.m_XAxis.Value += add;
        }

        /// <summary>
        /// tilt値の加算
        /// </summary>
        /// <param name="add">加算値</param>
        public void AddInputValueY( float add )
        {
            if (virtualCamera == null) return;

            // Adds to the current tilt rather than replacing it, matching AddInputValueX.
            virtualCamera.m_YAxis.Value += add;
        }

        /// <summary>
        /// tilt値のリセット
        /// </summary>
        public void ResetInputValueY()
        {
            if( virtualCamera == null ) return;

            virtualCamera.m_YAxis.Value = 0f;
        }

        public void InvertXAxisInput( bool invert )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_XAxis.m_InvertInput = invert;
        }

        public void InvertYAxisInput( bool invert )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_YAxis.m_InvertInput = invert;
        }

        public void SetRigHeight( RigType type, float height )
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_Orbits[(int)type].m_Height = height;
        }

        public void SetRigRadius( RigType type, float radius )
        {
            if( virtualCamera == null ) return;
            // Overwrites one orbit directly; a later radius assignment rescales all three and
            // discards this value.
            virtualCamera.m_Orbits[(int)type].m_Radius = radius;
        }

        public override void Zoom( float value )
        {
            zoomRate = value;
            virtualCamera.m_Lens.FieldOfView = CalcFOV();
        }

        public override void ZoomIn()
        {
            Zoom( zoomRate + Time.deltaTime * zoomSpeed );
        }

        public override void ZoomOut()
        {
            Zoom( zoomRate - Time.deltaTime * zoomSpeed );
        }
    }
}
