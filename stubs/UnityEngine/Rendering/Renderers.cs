// Part of the plain engine stand-in: renderers, cameras, lights and particles as plain state (nothing is drawn);
// the camera's screen/world conversions use real projection math on the Screen size.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Shared = new Material[0];
        bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Only the enabled flag and the object's active state decide the result here. Unity's
        /// isVisible is true only while some camera actually renders the renderer.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public uint renderingLayerMask { get; set; } = 1;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public Transform probeAnchor { get; set; }

        /// <summary>
        /// This stub stands in a zero-size box at the transform's position for the world bounds.
        /// Unity computes them from the renderer's geometry.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public Bounds localBounds { get; set; }

        public Material sharedMaterial
        {
            get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { if (m_Shared.Length == 0) m_Shared = new Material[1]; m_Shared[0] = value; m_Instanced = false; }
        }

        public Material[] sharedMaterials { get { return (Material[])m_Shared.Clone(); } set { m_Shared = value ?? new Material[0]; m_Instanced = false; } }

        // the first use of material/materials gives the renderer its own copies, as the engine does
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_Shared.Length; i++)
                if (m_Shared[i] != null) { var m = new Material(m_Shared[i]); m.name = m_Shared[i].name + " (Instance)"; m_Shared[i] = m; }
        }

        public Material material
        {
            get { Instance(); return m_Shared.Length > 0 ? m_Shared[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }

        public Material[] materials { get { Instance(); return (Material[])m_Shared.Clone(); } set { sharedMaterials = value; m_Instanced = true; } }

        MaterialPropertyBlock m_Block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
        /// <summary>
        /// The body is empty, so dest is left untouched. Unity copies the renderer's stored
        /// property values into it. Here the block from SetPropertyBlock is kept only so
        /// HasPropertyBlock can answer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        public bool HasPropertyBlock() { return m_Block != null; }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Shared); }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
        public override Bounds bounds
        {
            get
            {
                var f = GetComponent<MeshFilter>();
                var mesh = f != null ? f.sharedMesh : null;
                if (mesh == null) return base.bounds;
                var lb = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                var e = lb.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_Instanced) { m_Mesh = (Mesh)Object.Instantiate(m_Mesh); m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public bool skinnedMotionVectors { get; set; } = true;
        public override Bounds bounds { get { var c = sharedMesh != null ? sharedMesh.bounds : new Bounds(); return new Bounds(transform.TransformPoint(c.center), Vector3.Scale(c.size, transform.lossyScale)); } }

        public float GetBlendShapeWeight(int index) { return m_Weights.TryGetValue(index, out var w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { m_Weights[index] = value; }
        /// <summary>
        /// Only the shared mesh's vertices and triangles are copied, so bones and blend-shape
        /// weights have no effect on the result. Unity bakes the current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
    }

    public enum LineAlignment { View = 0, TransformZ = 1 }
    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public int positionCount { get { return m_Positions.Length; } set { Array.Resize(ref m_Positions, Math.Max(0, value)); } }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public AnimationCurve widthCurve { get; set; }
        public Gradient colorGradient { get; set; }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, m_Positions.Length); Array.Copy(m_Positions, positions, n); return n; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// The body is empty, while Unity removes all of the trail's points here.
        /// </summary>
        public void Clear() { }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        public enum MonoOrStereoscopicEye { Left = 0, Right = 1, Mono = 2 }
        public enum StereoscopicEye { Left = 0, Right = 1 }

        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// This is always null in this stub, even inside the callbacks that Render fires. Unity
        /// gives the camera that is rendering at that moment.
        /// </summary>
        public static Camera current { get { return null; } }

        public static Camera[] allCameras
        {
            get { return Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled); }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }
        public static int GetAllCameras(Camera[] cameras) { var all = allCameras; int n = Math.Min(cameras.Length, all.Length); Array.Copy(all, cameras, n); return n; }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool allowDynamicResolution { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public bool stereoEnabled { get { return false; } }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public float stereoSeparation { get; set; } = 0.022f;
        public CameraType cameraType { get; set; } = CameraType.Game;
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public OpaqueSortMode opaqueSortMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public bool forceIntoRenderTexture { get; set; }

        public float aspect { get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Math.Max(1, pixelHeight); } set { m_Aspect = value; } }
        float m_Aspect = -1f;
        public void ResetAspect() { m_Aspect = -1f; }

        public int pixelWidth { get { return (int)((targetTexture != null ? targetTexture.width : Screen.width) * rect.width); } }
        public int pixelHeight { get { return (int)((targetTexture != null ? targetTexture.height : Screen.height) * rect.height); } }
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }
        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); } set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); } }

        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
            // An assigned matrix is dropped, so the getter keeps deriving it from the transform.
            // Unity uses a set matrix until ResetWorldToCameraMatrix is called.
            set { }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue) return m_Projection.Value;
                if (orthographic) return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_Projection = value; }
        }

        Matrix4x4? m_Projection;
        public void ResetProjectionMatrix() { m_Projection = null; }
        public void ResetWorldToCameraMatrix() { }

        // camera space: x right, y up, z forward (distance in front of the camera)
        Vector3 ToLocal(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 ToWorld(Vector3 local) { return transform.position + transform.rotation * local; }

        /// <summary>
        /// These conversions build their own projection from fieldOfView or orthographicSize and
        /// ignore any matrix assigned to projectionMatrix. Unity's conversions use the camera's
        /// projection matrix.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = ToLocal(position);
            float nx, ny;
            if (orthographic) { nx = l.x / (orthographicSize * aspect); ny = l.y / orthographicSize; }
            else
            {
                float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                float z = Math.Abs(l.z) < 1e-6f ? 1e-6f : l.z;
                nx = l.x * f / aspect / z; ny = l.y * f / z;
            }
            return new Vector3((nx + 1f) / 2f, (ny + 1f) / 2f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = position.z;
            Vector3 l;
            if (orthographic) l = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            else
            {
                float t = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                l = new Vector3(nx * t * aspect * z, ny * t * z, z);
            }
            return ToWorld(l);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Ray ViewportPointToRay(Vector3 pos)
        {
            var near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane + 1f));
            return new Ray(orthographic ? near : transform.position, orthographic ? far - near : near - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 pos) { return ViewportPointToRay(ScreenToViewportPoint(pos)); }

        public void Render() { onPreCull?.Invoke(this); onPreRender?.Invoke(this); onPostRender?.Invoke(this); }
        /// <summary>
        /// The shader and tag are ignored, and SetReplacementShader below has no effect. Unity
        /// renders with the replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { Render(); }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        /// <summary>
        /// Only the listed settings and the pose are copied. Unity's CopyFrom copies all of the
        /// camera's settings.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth; cullingMask = other.cullingMask;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; rect = other.rect; targetTexture = other.targetTexture;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    public enum OpaqueSortMode { Default = 0, FrontToBack = 1, NoDistanceSort = 2 }
    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; } = 21.8f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public int cullingMask { get; set; } = -1;
        public LightRenderMode renderMode { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
        public Flare flare { get; set; }
        public float colorTemperature { get; set; } = 6570f;
        public bool useColorTemperature { get; set; }
    }

    public sealed class Flare : Object { }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeys, time, k => k.color, k => k.time, Color.LerpUnclamped, mode);
            c.a = Sample(alphaKeys, time, k => k.alpha, k => k.time, Mathf.LerpUnclamped, mode);
            return c;
        }

        static V Sample<K, V>(K[] keys, float t, Func<K, V> value, Func<K, float> time, Func<V, V, float, V> lerp, GradientMode mode)
        {
            if (keys == null || keys.Length == 0) return default(V);
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (t <= time(keys[i]))
                {
                    float a = time(keys[i - 1]), b = time(keys[i]);
                    return mode == GradientMode.Fixed ? value(keys[i]) : lerp(value(keys[i - 1]), value(keys[i]), b > a ? (t - a) / (b - a) : 0f);
                }
            return value(keys[keys.Length - 1]);
        }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }
}
