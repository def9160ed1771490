/*
 * Third-person camera built on a CinemachineFreeLook. Start caches the component, records the lens
 * FOV for CameraBase zoom and overrides the three orbit heights. After that, the public methods
 * push follow and look targets, axis input names and values, orbit sizes and lens FOV into it.
 * Most setters return silently while the FreeLook is not yet cached. LateUpdate snapshots the
 * transform position each frame so SetPrevPos and CopyFrom can restore where the camera ended the
 * last frame.
 */
using UnityEngine;
using Cinemachine;

namespace Delta.Cinemachine
{
    public class TPSCamera : CameraBase
    {
        /// <summary>
        /// These values double as indices into m_Orbits, whose three entries CinemachineFreeLook
        /// orders top, middle, bottom.
        /// </summary>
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
                // Negative input clamps to 0. The three orbits keep a 4:7:8 ratio against base_ 8,
                // so radius 8 gives 4, 7 and 8, and radius 4 gives 2, 3.5 and 4. There is no null
                // guard here, so this needs Start to have cached the FreeLook.
                radius_ = Mathf.Max( 0, value );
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
            virtualCamera = GetComponent<CinemachineFreeLook>();
            // Must be read before base.Start, which derives the zoom range from defaultFOV.
            defaultFOV = virtualCamera.m_Lens.FieldOfView;
            prevPos = transform.position;

            // 初期値Top 4f, Middle 1 ,Bottom -4
            virtualCamera.m_Orbits[(int)RigType.Top]
                .m_Height = 6f;
            virtualCamera.m_Orbits[(int)RigType.Middle]
                .m_Height = 1.5f;
            virtualCamera.m_Orbits[(int)RigType.Bottom]
                .m_Height = -4f;

            base.Start();
        }

        private void LateUpdate()
        {
            // Runs after Update, so prevPos holds where the camera ended the last frame;
            // SetPrevPos and CopyFrom use it to undo movement applied since then.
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
            // Clears any injected axis value so input switches cleanly to the newly named axes.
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
            // The base call turns the transform directly, so the FreeLook must rederive its pose
            // from that new orientation.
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

            // デフォルトgame value、paw値　Roll:0,Tilt:0.5
            virtualCamera.m_XAxis.Value = 0;
            // 0.5 is the middle of the FreeLook vertical axis range of 0 to 1, which places the
            // camera on the middle orbit.
            virtualCamera.m_YAxis.Value = .5f;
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
        /// tilt値のリセット
        /// </summary>
        public void ResetInputValueY()
        {
            if( virtualCamera == null ) return;
            virtualCamera.m_YAxis.Value = 0.5f;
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
            virtualCamera.m_Orbits[(int)type].m_Radius = radius;
        }

        public override void Zoom( float value )
        {
            zoomRate = Mathf.Clamp01(value);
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

        /// <summary>
        /// カメラ位置の調整
        /// </summary>
        /// <param name="position">カメラ位置</param>
        public void SetPositionForce( Vector3 position )
        {
            if( virtualCamera == null ) return;
            // Keeps the current rotation and moves only the position.
            virtualCamera.ForceCameraPosition( position, transform.rotation );
        }

        /// <summary>
        /// 古いカメラからのコピー
        /// </summary>
        /// <param name="old">古いカメラ</param>
        public void CopyFrom( TPSCamera old )
        {
            // Copies the old camera's last-frame position snapshot and both axis values, so this
            // rig starts where the old one was. A null old argument throws here.
            if( virtualCamera == null || old.virtualCamera == null ) return;

            transform.position = old.prevPos;
            virtualCamera.m_XAxis.Value = old.virtualCamera.m_XAxis.Value;
            virtualCamera.m_YAxis.Value = old.virtualCamera.m_YAxis.Value;
        }

    }
}
