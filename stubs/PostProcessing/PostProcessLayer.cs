// Stand-in for the post-processing stack's camera layer (UnityEngine.Rendering.PostProcessing.PostProcessLayer):
// which volumes the camera takes (trigger and layer mask) and its antialiasing settings, as state only.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Transform volumeTrigger;
        /// <summary>The layer mask's bits (the engine's LayerMask.GetMask value).</summary>
        public int volumeLayer;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
    }

    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode = false;
        public bool keepAlpha = false;
    }

    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }

        public Quality quality = Quality.High;
    }

    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }
}
