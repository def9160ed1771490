// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's colliders.
// No physics simulation: a collider keeps its settings and shape values only (a CharacterController's moves raise
// the trigger messages, CharacterController.cs).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        [SerializeField] bool m_IsTrigger;   // serialized, so a prefab or bundle tree makes a trigger
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        // Serialized, so a prefab or bundle tree gives the box its shape.
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    public class MeshCollider : Collider
    {
        public bool convex { get; set; }
    }
}
