// Part of the plain engine stand-in: CharacterController. No physics world: Move moves the transform by the whole
// motion, except that a move down stops where its base (the capsule's bottom less the skin) meets a box collider: a
// sphere of its radius, raised by stepOffset, is swept down with Physics' casts, passing the boxes it starts in. The
// controller counts as grounded after a move that did not go up. After a move, the trigger box colliders its capsule
// now overlaps and did not (or no longer overlaps) get OnTriggerEnter (OnTriggerExit) with the controller, and the
// controller's object gets it with the box, as the engine's physics step would send them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    public class CharacterController : Collider
    {
        Vector3 m_Velocity;
        List<Collider> m_Triggers = new List<Collider>();

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool detectCollisions { get; set; } = true;
        public bool enableOverlapRecovery { get; set; } = true;
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public Vector3 velocity { get { return m_Velocity; } }
        public Bounds bounds { get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, height, radius * 2f)); } }

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            if (motion.y < 0f)
            {
                var foot = transform.position + center + Vector3.down * (height / 2f - skinWidth) + Vector3.up * (stepOffset + radius);
                foreach (var hit in Physics.SphereCastAll(foot, radius, Vector3.down, stepOffset - motion.y, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    if (hit.distance > 0f) motion.y = Mathf.Max(motion.y, Mathf.Min(0f, stepOffset - hit.distance));
            }
            if (motion.sqrMagnitude >= minMoveDistance * minMoveDistance) transform.position += motion;
            float dt = Time.deltaTime;
            m_Velocity = dt > 0f ? motion / dt : Vector3.zero;
            isGrounded = motion.y <= 0f;
            collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
            var bottom = transform.position + center + Vector3.down * (height / 2f - radius);
            var inside = Physics.SphereCastAll(bottom, radius, Vector3.up, height - 2f * radius, ~0, QueryTriggerInteraction.Collide)
                .Select(hit => hit.collider).Where(c => c.isTrigger).ToList();
            foreach (var c in inside.Except(m_Triggers)) Message("OnTriggerEnter", c);
            foreach (var c in m_Triggers.Except(inside)) Message("OnTriggerExit", c);
            m_Triggers = inside;
            return collisionFlags;
        }

        void Message(string name, Collider box)
        {
            box.SendMessage(name, this, SendMessageOptions.DontRequireReceiver);
            SendMessage(name, box, SendMessageOptions.DontRequireReceiver);
        }

        public bool SimpleMove(Vector3 speed)
        {
            speed.y = 0f;
            Move(speed * Time.deltaTime);
            return isGrounded;
        }
    }
}
