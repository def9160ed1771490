// Part of the plain engine stand-in: Random (System.Random underneath).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();
        static int s_seed;

        [Serializable]
        public struct State { public int s0; }

        /// <summary>
        /// Only the seed is kept, so assigning a saved state restarts the sequence from that seed,
        /// while Unity's state resumes at the saved position.
        /// </summary>
        public static State state { get { return new State { s0 = s_seed }; } set { InitState(value.s0); } }

        public static void InitState(int seed) { s_seed = seed; s_rng = new System.Random(seed); }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed { get { return s_seed; } set { InitState(value); } }

        /// <summary>
        /// NextDouble never returns 1, so neither value nor float Range can return its upper bound,
        /// while in Unity both bounds are inclusive.
        /// </summary>
        public static float value { get { return (float)s_rng.NextDouble(); } }

        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (float)s_rng.NextDouble() * (maxInclusive - minInclusive); }

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return s_rng.Next(minInclusive, maxExclusive);
        }

        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }

        public static Quaternion rotation { get { return Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f)); } }
        /// <summary>
        /// Angles drawn separately per Euler axis are not spread evenly over all rotations, unlike
        /// Unity's rotationUniform.
        /// </summary>
        public static Quaternion rotationUniform { get { return rotation; } }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) { return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f); }

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var c = Color.HSVToRGB(Mathf.Lerp(hueMin, hueMax, value), Mathf.Lerp(saturationMin, saturationMax, value), Mathf.Lerp(valueMin, valueMax, value), true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
