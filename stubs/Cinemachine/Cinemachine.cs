// Stand-in for Cinemachine: virtual cameras that place their own transform from a follow target and a look-at
// target when asked to update (the free-look camera orbits its follow target by its X axis angle, at the radius
// and height its Y axis picks from three orbits), and the brain with its blend state and camera-cut event.
// Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    [Serializable]
    public struct AxisState
    {
        public float Value;
        public string m_InputAxisName;
        public float m_InputAxisValue;
        public bool m_InvertInput;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }

        /// <summary>Places this camera's transform for the current targets.</summary>
        public abstract void UpdateCameraState(Vector3 worldUp, float deltaTime);

        public virtual void ForceCameraPosition(Vector3 pos, Quaternion rot)
        {
            transform.position = pos;
            transform.rotation = rot;
        }

        protected void Aim(Transform lookAt, Vector3 worldUp)
        {
            if (lookAt != null && lookAt.position != transform.position) {
                transform.rotation = Quaternion.LookRotation(lookAt.position - transform.position, worldUp);
            }
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };
        public Transform m_LookAt;
        public Transform m_Follow;

        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }

        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            Aim(m_LookAt, worldUp);
        }
    }

    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        [Serializable]
        public struct Orbit
        {
            public float m_Height;
            public float m_Radius;

            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }

        public LensSettings m_Lens = new LensSettings { FieldOfView = 40f };
        public Transform m_LookAt;
        public Transform m_Follow;
        /// <summary>Value: degrees around the follow target.</summary>
        public AxisState m_XAxis;
        /// <summary>Value: 0 at the top orbit, 0.5 at the middle one, 1 at the bottom one.</summary>
        public AxisState m_YAxis = new AxisState { Value = 0.5f };
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };

        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }
        public override Transform Follow { get { return m_Follow; } set { m_Follow = value; } }

        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (m_Follow != null) {
                float y = Mathf.Clamp01(m_YAxis.Value);
                Orbit from = y < 0.5f ? m_Orbits[0] : m_Orbits[1];
                Orbit to = y < 0.5f ? m_Orbits[1] : m_Orbits[2];
                float t = y < 0.5f ? y * 2f : (y - 0.5f) * 2f;
                float height = Mathf.Lerp(from.m_Height, to.m_Height, t);
                float radius = Mathf.Lerp(from.m_Radius, to.m_Radius, t);
                Vector3 offset = Quaternion.AngleAxis(m_XAxis.Value, worldUp) * new Vector3(0f, 0f, -radius) + worldUp * height;
                transform.position = m_Follow.position + offset;
            }
            Aim(m_LookAt, worldUp);
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        [Serializable]
        public class BrainEvent : UnityEvent<CinemachineBrain>
        {
        }

        public BrainEvent m_CameraCutEvent = new BrainEvent();

        /// <summary>Cuts are instant here: no blend is ever under way.</summary>
        public bool IsBlending { get { return false; } }
    }
}
