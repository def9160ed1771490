// Stand-in for the post-processing stack's volume, profile and parameters (UnityEngine.Rendering.PostProcessing).
// A profile holds one settings object per effect type; each setting's parameters keep an override flag and a
// value. Nothing is rendered: the values are state the code reads back.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public float weight = 1f;
        public float priority = 0f;
        public PostProcessProfile profile;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool HasSettings<T>() where T : PostProcessEffectSettings
        {
            return settings.Exists(s => s is T);
        }

        /// <summary>The profile's setting of type T, or null when it has none.</summary>
        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            return (T)settings.Find(s => s is T);
        }
    }

    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
    }

    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class VignetteModeParameter : ParameterOverride<VignetteMode> { }
    [Serializable] public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
    [Serializable] public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    [Serializable] public sealed class EyeAdaptationParameter : ParameterOverride<EyeAdaptation> { }
    [Serializable] public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }

    public abstract class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }

    public enum VignetteMode { Classic, Masked }
    public enum KernelSize { Small, Medium, Large, VeryLarge }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }
    public enum EyeAdaptation { Progressive, Fixed }
    public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = Color.black };
        public BoolParameter ambientOnly = new BoolParameter { value = true };
        public FloatParameter thicknessModifier = new FloatParameter { value = 1f };
    }

    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public Vector2Parameter filtering = new Vector2Parameter { value = new Vector2(50f, 95f) };
        public FloatParameter minLuminance = new FloatParameter { value = 0f };
        public FloatParameter maxLuminance = new FloatParameter { value = 0f };
        public FloatParameter keyValue = new FloatParameter { value = 1f };
        public EyeAdaptationParameter eyeAdaptation = new EyeAdaptationParameter { value = EyeAdaptation.Progressive };
        public FloatParameter speedUp = new FloatParameter { value = 2f };
        public FloatParameter speedDown = new FloatParameter { value = 1f };
    }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter clamp = new FloatParameter { value = 65472f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter anamorphicRatio = new FloatParameter { value = 0f };
        public ColorParameter color = new ColorParameter { value = Color.white };
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public BoolParameter fastMode = new BoolParameter { value = false };
    }

    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    public sealed class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter { value = true };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter size = new FloatParameter { value = 1f };
        public FloatParameter lumContrib = new FloatParameter { value = 0.8f };
    }

    public sealed class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter intensityX = new FloatParameter { value = 1f };
        public FloatParameter intensityY = new FloatParameter { value = 1f };
        public FloatParameter centerX = new FloatParameter { value = 0f };
        public FloatParameter centerY = new FloatParameter { value = 0f };
        public FloatParameter scale = new FloatParameter { value = 1f };
    }

    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter { value = 270f };
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
        public FloatParameter maximumMarchDistance = new FloatParameter { value = 100f };
        public FloatParameter distanceFade = new FloatParameter { value = 0.5f };
        public FloatParameter vignette = new FloatParameter { value = 0.5f };
    }

    public sealed class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter { value = VignetteMode.Classic };
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public Vector2Parameter center = new Vector2Parameter { value = new Vector2(0.5f, 0.5f) };
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
        public FloatParameter roundness = new FloatParameter { value = 1f };
        public BoolParameter rounded = new BoolParameter { value = false };
    }
}
