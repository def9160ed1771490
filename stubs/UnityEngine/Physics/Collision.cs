// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's Collision,
// the contact passed to OnCollisionEnter/Exit. The stand-in simulates no contacts; a caller
// that wants to deliver one builds it from the other collider.
namespace UnityEngine
{
    public class Collision
    {
        public Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; set; }
    }
}
