// Part of the plain engine stand-in: immediate-mode GUI and GL calls (no output), Graphics, ScreenCapture,
// QualitySettings, RenderSettings, Cursor and the character controller, all as plain state.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";
        public static GUIContent none { get { return new GUIContent(""); } }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Only fontSize and alignment are copied; fontStyle, wordWrap, richText and normal keep
        /// their defaults. Unity's copy constructor copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; alignment = other.alignment; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public static GUIStyle none { get { return new GUIStyle(); } }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public sealed class GUILayoutOption { }

    public class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // nothing is drawn and nothing is clicked in the stand-in
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static string TextField(Rect position, string text) { return text; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
    }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    /// <summary>
    /// Layout calls do nothing and layout options carry no value, so unmatched Begin and End calls
    /// go unnoticed. Unity reports them as layout errors.
    /// </summary>
    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
    }

    public class GUIUtility
    {
        static string s_copyBuffer = "";
        /// <summary>
        /// The copy buffer lives only in this process. Unity reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get { return s_copyBuffer; } set { s_copyBuffer = value ?? ""; } }
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        public static void ExitGUI() { }
    }

    public sealed class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        public static bool wireframe { get; set; }
        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { Clear(clearDepth, clearColor, backgroundColor, 1f); }
        /// <summary>
        /// depth and clearDepth are ignored, and only the pixels of the active render texture are
        /// filled. With no active texture nothing happens, whereas Unity clears the screen.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth)
        {
            var rt = RenderTexture.active;
            if (clearColor && rt != null)
            {
                Color32 c = backgroundColor;
                var p = new Color32[rt.width * rt.height];
                for (int i = 0; i < p.Length; i++) p[i] = c;
                rt.m_Pixels = p;
            }
        }
        public static void Flush() { }
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    public class Graphics
    {
        static Color32[] PixelsOf(Texture t)
        {
            if (t is Texture2D t2) return t2.PixelsForCopy;
            if (t is RenderTexture rt) return rt.m_Pixels;
            return null;
        }

        // copies the source's pixels into the destination when both are the same size (no shader is run)
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            var p = PixelsOf(source);
            // A source with no readable pixels, or of a different size, leaves dest with null
            // pixels rather than a scaled copy. The material, pass, scale and offset overloads
            // ignore those arguments, and Blit(source, mat) does nothing, where Unity would draw
            // to the screen.
            dest.m_Pixels = p != null && source.width == dest.width && source.height == dest.height ? (Color32[])p.Clone() : null;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest); }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { Blit(source, dest); }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { Blit(source, dest); }

        public static bool ConvertTexture(Texture src, Texture dst)
        {
            var p = PixelsOf(src);
            // A size mismatch leaves dst unchanged but still returns true, whereas Unity scales
            // between sizes. CopyTexture shares this path, so it also fails silently where Unity
            // reports mismatched textures.
            if (p == null || src.width != dst.width || src.height != dst.height) return true;
            if (dst is Texture2D t2) t2.SetPixels32(p);
            else if (dst is RenderTexture rt) rt.m_Pixels = (Color32[])p.Clone();
            return true;
        }

        public static void CopyTexture(Texture src, Texture dst) { ConvertTexture(src, dst); }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;
    }

    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }

    public static class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }

        // the stand-in draws nothing: a capture is a blank image of the screen's size
        public static Texture2D CaptureScreenshotAsTexture() { return CaptureScreenshotAsTexture(1); }

        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int s = Math.Max(1, superSize);
            return new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
        }

        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            var path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Application.persistentDataPath, filename);
            // The blank PNG is written at once. Unity saves the capture only after the frame has
            // been rendered.
            System.IO.File.WriteAllBytes(path, CaptureScreenshotAsTexture(superSize).EncodeToPNG());
        }

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture) { renderTexture.m_Pixels = null; }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
    public enum SkinWeights { OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }

    public sealed class QualitySettings
    {
        static int s_level = 2;
        /// <summary>
        /// The six names are fixed, and the level starts at 2 ("Medium"). Indices are clamped, so
        /// SetQualityLevel(9) gives 5 and DecreaseLevel at 0 stays at 0. In Unity, the names and
        /// levels come from the project's quality settings.
        /// </summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static void IncreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_level + 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(s_level - 1); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 40f;
        public static int shadowCascades { get; set; } = 2;
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int pixelLightCount { get; set; } = 4;
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool billboardsFaceCameraPosition { get; set; }
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 16;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        /// <summary>
        /// Both color spaces always report Linear here. In Unity they follow the project's player
        /// settings.
        /// </summary>
        public static ColorSpace activeColorSpace { get { return ColorSpace.Linear; } }
        public static ColorSpace desiredColorSpace { get { return ColorSpace.Linear; } }
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    public sealed class RenderSettings : Object
    {
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color ambientSkyColor { get { return ambientLight; } set { ambientLight = value; } }
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = Color.gray;
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; } = 128;
        public static Texture customReflection { get; set; }
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    public class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        /// <summary>
        /// The texture and mode are ignored, and visible and lockState are plain values. Unity
        /// applies all of them to the system cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
