// Part of the plain engine stand-in (assembly UnityEngine): stands in for the engine's Physics
// queries. There is no simulation; settings keep their values. Casts (Raycast, RaycastAll, SphereCastAll) sweep a ray
// or sphere against the BoxColliders only: active, enabled, on a layer in the mask, triggers too unless
// QueryTriggerInteraction.Ignore. A box is axis-aligned: its transform's position plus the collider's center and size
// scaled by lossyScale; rotation is ignored (the served worlds' floor and lifts are not turned). A hit gives the point
// on the box, the face normal, the distance along the cast and the collider. As in the engine, a sphere that overlaps
// a box at the start hits it at distance 0 (point zero, normal against the cast) and a ray starting inside a box misses it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly HashSet<int> ignoredPairs_ = new HashSet<int>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default(RaycastHit);
            foreach (var hit in Sweep(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (hitInfo.collider == null || hit.distance < hitInfo.distance) hitInfo = hit;
            return hitInfo.collider != null;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Sweep(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Sweep(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        // The sphere's centre as a ray against each box grown by the radius (slab test); the hit point is the box's
        // point nearest the centre where it stops.
        static List<RaycastHit> Sweep(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            var dir = direction.normalized;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0 || (box.isTrigger && query == QueryTriggerInteraction.Ignore)) continue;
                var scale = box.transform.lossyScale;
                var center = box.transform.position + Vector3.Scale(box.center, scale);
                var half = Vector3.Scale(box.size, scale) * 0.5f;
                half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int axis = -1;
                for (int i = 0; i < 3; i++)
                {
                    float o = origin[i] - center[i], h = half[i] + radius;
                    if (dir[i] == 0f) { if (Mathf.Abs(o) > h) exit = float.NegativeInfinity; continue; }
                    float t1 = (-h - o) / dir[i], t2 = (h - o) / dir[i];
                    if (Mathf.Min(t1, t2) > enter) { enter = Mathf.Min(t1, t2); axis = i; }
                    exit = Mathf.Min(exit, Mathf.Max(t1, t2));
                }
                if (enter > exit || exit < 0f || enter > maxDistance) continue;
                if (enter < 0f)
                {
                    if (radius > 0f) hits.Add(new RaycastHit { normal = -dir, collider = box });
                    continue;
                }
                var normal = Vector3.zero;
                normal[axis] = -Mathf.Sign(dir[axis]);
                var at = origin + dir * enter;
                hits.Add(new RaycastHit { point = Vector3.Max(center - half, Vector3.Min(center + half, at)), normal = normal, distance = enter, collider = box });
            }
            return hits;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = PairKey(layer1, layer2);
            if (ignore)
            {
                ignoredPairs_.Add(key);
            }
            else
            {
                ignoredPairs_.Remove(key);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredPairs_.Contains(PairKey(layer1, layer2));
        }

        static int PairKey(int a, int b)
        {
            return a < b ? a * 32 + b : b * 32 + a;
        }
    }
}
