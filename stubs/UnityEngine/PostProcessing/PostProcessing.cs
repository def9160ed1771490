// Part of the plain engine stand-in: the post-processing stack's volumes, profiles and effect settings as plain state
// (parameters with override flags; no image effect is applied).
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;
    }

    [Serializable]
    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false) { }
        public ParameterOverride(T value) : this(value, false) { }
        public ParameterOverride(T value, bool overrideState) { this.value = value; this.overrideState = overrideState; }

        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class Vector2Parameter : ParameterOverride<Vector2> { }
    [Serializable] public sealed class Vector3Parameter : ParameterOverride<Vector3> { }
    [Serializable] public sealed class Vector4Parameter : ParameterOverride<Vector4> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    public enum VignetteMode { Classic = 0, Masked = 1 }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance = 0, MultiScaleVolumetricObscurance = 1 }
    public enum AmbientOcclusionQuality { Lowest = 0, Low = 1, Medium = 2, High = 3, Ultra = 4 }
    public enum EyeAdaptation { Progressive = 0, Fixed = 1 }
    public enum KernelSize { Small = 0, Medium = 1, Large = 2, VeryLarge = 3 }
    public enum ScreenSpaceReflectionPreset { Lower = 0, Low = 1, Medium = 2, High = 3, Higher = 4, Ultra = 5, Overkill = 6, Custom = 7 }
    public enum ScreenSpaceReflectionResolution { Downsampled = 0, FullSize = 1, Supersampled = 2 }

    [Serializable] public sealed class VignetteModeParameter : ParameterOverride<VignetteMode> { }
    [Serializable] public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    [Serializable] public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }
    [Serializable] public sealed class EyeAdaptationParameter : ParameterOverride<EyeAdaptation> { }
    [Serializable] public sealed class KernelSizeParameter : ParameterOverride<KernelSize> { }
    [Serializable] public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }
    [Serializable] public sealed class ScreenSpaceReflectionResolutionParameter : ParameterOverride<ScreenSpaceReflectionResolution> { }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter();

        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (var f in GetType().GetFields())
                if (f.GetValue(this) is ParameterOverride p && !(excludeEnabled && p == enabled)) p.overrideState = state;
        }

        /// <summary>
        /// No effect here overrides this base check, so an effect with its enabled flag set counts
        /// as enabled at any intensity, unlike Unity, where effects such as Bloom and
        /// AmbientOcclusion override it and also require a positive intensity.
        /// </summary>
        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) { return enabled.value; }

        internal PostProcessEffectSettings Copy()
        {
            var c = (PostProcessEffectSettings)CreateInstance(GetType());
            foreach (var f in GetType().GetFields())
            {
                var v = f.GetValue(this);
                if (v is ParameterOverride p)
                {
                    var np = (ParameterOverride)Activator.CreateInstance(p.GetType());
                    np.overrideState = p.overrideState;
                    var vf = p.GetType().GetField("value");
                    vf.SetValue(np, vf.GetValue(p));
                    f.SetValue(c, np);
                }
                else f.SetValue(c, v);
            }
            return c;
        }
    }

    /// <summary>
    /// Empty in this stub, unlike Unity's context, which carries the camera, command buffer and
    /// render targets.
    /// </summary>
    public sealed class PostProcessRenderContext { }

    [Serializable]
    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter threshold = new FloatParameter { value = 1f };
        public FloatParameter softKnee = new FloatParameter { value = 0.5f };
        public FloatParameter clamp = new FloatParameter { value = 65472f };
        public FloatParameter diffusion = new FloatParameter { value = 7f };
        public FloatParameter anamorphicRatio = new FloatParameter();
        public ColorParameter color = new ColorParameter { value = Color.white };
        public BoolParameter fastMode = new BoolParameter();
        public TextureParameter dirtTexture = new TextureParameter();
        public FloatParameter dirtIntensity = new FloatParameter();
    }

    [Serializable]
    public sealed class Vignette : PostProcessEffectSettings
    {
        public VignetteModeParameter mode = new VignetteModeParameter();
        public ColorParameter color = new ColorParameter { value = new Color(0f, 0f, 0f, 1f) };
        public Vector2Parameter center = new Vector2Parameter { value = new Vector2(0.5f, 0.5f) };
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter smoothness = new FloatParameter { value = 0.2f };
        public FloatParameter roundness = new FloatParameter { value = 1f };
        public BoolParameter rounded = new BoolParameter();
        public TextureParameter mask = new TextureParameter();
        public FloatParameter opacity = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public FloatParameter intensity = new FloatParameter();
        public ColorParameter color = new ColorParameter { value = Color.black };
        public BoolParameter ambientOnly = new BoolParameter { value = true };
        public FloatParameter noiseFilterTolerance = new FloatParameter();
        public FloatParameter blurTolerance = new FloatParameter { value = -4.6f };
        public FloatParameter upsampleTolerance = new FloatParameter { value = -12f };
        public FloatParameter thicknessModifier = new FloatParameter { value = 1f };
        public FloatParameter directLightingStrength = new FloatParameter();
        public FloatParameter radius = new FloatParameter { value = 0.25f };
        public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter { value = AmbientOcclusionQuality.Medium };
    }

    [Serializable]
    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public Vector2Parameter filtering = new Vector2Parameter { value = new Vector2(50f, 95f) };
        public FloatParameter minLuminance = new FloatParameter { value = 0f };
        public FloatParameter maxLuminance = new FloatParameter { value = 0f };
        public FloatParameter keyValue = new FloatParameter { value = 1f };
        public EyeAdaptationParameter eyeAdaptation = new EyeAdaptationParameter();
        public FloatParameter speedUp = new FloatParameter { value = 2f };
        public FloatParameter speedDown = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public TextureParameter spectralLut = new TextureParameter();
        public FloatParameter intensity = new FloatParameter();
        public BoolParameter fastMode = new BoolParameter();
    }

    [Serializable]
    public sealed class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter { value = 10f };
        public FloatParameter aperture = new FloatParameter { value = 5.6f };
        public FloatParameter focalLength = new FloatParameter { value = 50f };
        public KernelSizeParameter kernelSize = new KernelSizeParameter { value = KernelSize.Medium };
    }

    [Serializable]
    public sealed class Grain : PostProcessEffectSettings
    {
        public BoolParameter colored = new BoolParameter { value = true };
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter size = new FloatParameter { value = 1f };
        public FloatParameter lumContrib = new FloatParameter { value = 0.8f };
    }

    [Serializable]
    public sealed class LensDistortion : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter();
        public FloatParameter intensityX = new FloatParameter { value = 1f };
        public FloatParameter intensityY = new FloatParameter { value = 1f };
        public FloatParameter centerX = new FloatParameter();
        public FloatParameter centerY = new FloatParameter();
        public FloatParameter scale = new FloatParameter { value = 1f };
    }

    [Serializable]
    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter { value = 270f };
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    [Serializable]
    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
        public IntParameter maximumIterationCount = new IntParameter { value = 16 };
        public ScreenSpaceReflectionResolutionParameter resolution = new ScreenSpaceReflectionResolutionParameter { value = ScreenSpaceReflectionResolution.Downsampled };
        public FloatParameter thickness = new FloatParameter { value = 8f };
        public FloatParameter maximumMarchDistance = new FloatParameter { value = 100f };
        public FloatParameter distanceFade = new FloatParameter { value = 0.5f };
        public FloatParameter vignette = new FloatParameter { value = 0.5f };
    }

    /// <summary>
    /// This stub holds only these few colour grading parameters, where Unity's ColorGrading also
    /// has a grading mode, tonemapping, lift, gamma, gain, channel mixing and curves.
    /// </summary>
    [Serializable]
    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter temperature = new FloatParameter();
        public FloatParameter tint = new FloatParameter();
        public FloatParameter postExposure = new FloatParameter();
        public FloatParameter hueShift = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
        public FloatParameter contrast = new FloatParameter();
        public ColorParameter colorFilter = new ColorParameter { value = Color.white };
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public bool isDirty = true;

        public T AddSettings<T>() where T : PostProcessEffectSettings { return (T)AddSettings(typeof(T)); }

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type)) throw new InvalidOperationException("Effect already exists in the stack");
            var e = (PostProcessEffectSettings)CreateInstance(type);
            e.name = type.Name;
            e.enabled.value = true;
            settings.Add(e);
            isDirty = true;
            return e;
        }

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType())) throw new InvalidOperationException("Effect already exists in the stack");
            settings.Add(effect);
            isDirty = true;
            return effect;
        }

        public void RemoveSettings<T>() where T : PostProcessEffectSettings { RemoveSettings(typeof(T)); }
        /// <summary>
        /// Removes every setting of exactly this type and quietly does nothing when none is there,
        /// unlike Unity, which throws InvalidOperationException for an effect that isn't in the
        /// profile; isDirty is set either way.
        /// </summary>
        public void RemoveSettings(Type type) { settings.RemoveAll(s => s != null && s.GetType() == type); isDirty = true; }
        public bool HasSettings<T>() where T : PostProcessEffectSettings { return HasSettings(typeof(T)); }
        public bool HasSettings(Type type) { return settings.Exists(s => s != null && s.GetType() == type); }
        public T GetSetting<T>() where T : PostProcessEffectSettings { return (T)settings.Find(s => s is T); }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }

        internal PostProcessProfile Copy()
        {
            var p = CreateInstance<PostProcessProfile>();
            p.name = name + "(Clone)";
            foreach (var s in settings) if (s != null) p.settings.Add(s.Copy());
            return p;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float blendDistance;
        public float weight = 1f;
        public float priority;
        PostProcessProfile m_Internal;

        // the first use of profile gives the volume its own copy, as with a renderer's material
        public PostProcessProfile profile
        {
            get
            {
                if (m_Internal == null)
                {
                    m_Internal = sharedProfile != null ? sharedProfile.Copy() : ScriptableObject.CreateInstance<PostProcessProfile>();
                }
                return m_Internal;
            }
            set { m_Internal = value; }
        }

        public bool HasInstantiatedProfile() { return m_Internal != null; }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntialiasing = 2, TemporalAntialiasing = 3 }

        public Transform volumeTrigger;
        /// <summary>
        /// A plain int in this stub, where Unity's field is a LayerMask.
        /// </summary>
        public int volumeLayer;
        public Antialiasing antialiasingMode;
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget;
        public bool breakBeforeColorGrading;
    }

    [Serializable]
    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode;
        public bool keepAlpha;
    }

    [Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low = 0, Medium = 1, High = 2 }
        public Quality quality = Quality.High;
    }

    [Serializable]
    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }

    public static class PostProcessManager
    {
        public static PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            // The quick volume's object is left visible and is saved with the scene in this stub,
            // unlike Unity, which marks it HideAndDontSave.
            var go = new GameObject { name = "Quick Volume", layer = layer };
            var v = go.AddComponent<PostProcessVolume>();
            v.priority = priority;
            v.isGlobal = true;
            foreach (var s in settings) v.profile.AddSettings(s);
            return v;
        }
    }
}

namespace UnityEngine.PostProcessing
{
    // the earlier post-processing stack: its profile, kept as plain state
    public sealed class PostProcessingProfile : ScriptableObject { }

    public sealed class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
