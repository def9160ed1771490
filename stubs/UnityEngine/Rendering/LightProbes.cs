// Part of the plain engine stand-in: LightProbes. There is no baked lighting here, so rebuilding the probe
// tetrahedra has nothing to do.
namespace UnityEngine
{
    public sealed class LightProbes : Object
    {
        public static void TetrahedralizeAsync()
        {
        }
    }
}
