// Part of the plain engine stand-in: GeometryUtility's frustum planes of a camera and the planes/box test.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        /// <summary>The six planes (left, right, bottom, top, near, far) of the camera's view volume, normals inward.</summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        /// <summary>Planes from a world-to-clip matrix: a point is inside where -w &lt;= x, y, z &lt;= w.</summary>
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Vector4 r0 = worldToProjectionMatrix.GetRow(0);
            Vector4 r1 = worldToProjectionMatrix.GetRow(1);
            Vector4 r2 = worldToProjectionMatrix.GetRow(2);
            Vector4 r3 = worldToProjectionMatrix.GetRow(3);
            return new[]
            {
                ToPlane(r3 + r0), ToPlane(r3 - r0),
                ToPlane(r3 + r1), ToPlane(r3 - r1),
                ToPlane(r3 + r2), ToPlane(r3 - r2),
            };
        }

        /// <summary>True unless the box lies wholly on the outer side of one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float reach = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
                if (p.GetDistanceToPoint(c) + reach < 0f)
                {
                    return false;
                }
            }
            return true;
        }

        static Plane ToPlane(Vector4 v)
        {
            var n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            return new Plane(n, v.w / len);
        }
    }
}
