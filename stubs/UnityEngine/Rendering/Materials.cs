// Part of the plain engine stand-in: Shader, Material and Mesh as plain state (properties kept by name; nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        static readonly List<string> s_names = new List<string>();
        static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_keywords = new HashSet<string>();

        Shader(string name) { this.name = name; }

        // every shader name is found: the stand-in has no shader files to miss
        public static Shader Find(string name) { return name == null ? null : new Shader(name); }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                if (!s_ids.TryGetValue(name, out int id)) { id = s_names.Count + 1; s_ids[name] = id; s_names.Add(name); }
                return id;
            }
        }

        /// <summary>
        /// Names come from a list indexed by id minus one, and an id never issued gives "#" plus
        /// the number; Unity offers no public way to turn an id back into a name.
        /// </summary>
        internal static string IDToName(int id) { lock (s_ids) return id > 0 && id <= s_names.Count ? s_names[id - 1] : "#" + id; }

        /// <summary>
        /// Always true here, unlike Unity, which reports whether the shader can run on the current
        /// graphics device.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int maximumLOD { get; set; } = -1;
        /// <summary>
        /// A fixed 2000 in this stub, unlike Unity, which reads the queue from the shader's own
        /// tags.
        /// </summary>
        public int renderQueue { get { return 2000; } }
        public static int globalMaximumLOD { get; set; } = -1;
        public int passCount { get { return 1; } }

        public static void SetGlobalFloat(string name, float value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int id, float value) { s_globals[id] = value; }
        public static void SetGlobalInt(string name, int value) { s_globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int id, Color value) { s_globals[id] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int id, Vector4 value) { s_globals[id] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int id, Texture value) { s_globals[id] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { return s_globals.TryGetValue(PropertyToID(name), out var v) && v is float f ? f : 0f; }
        public static Color GetGlobalColor(string name) { return s_globals.TryGetValue(PropertyToID(name), out var v) && v is Color c ? c : Color.clear; }
        public static Vector4 GetGlobalVector(string name) { return s_globals.TryGetValue(PropertyToID(name), out var v) && v is Vector4 c ? c : Vector4.zero; }
        public static Texture GetGlobalTexture(string name) { return s_globals.TryGetValue(PropertyToID(name), out var v) ? v as Texture : null; }
        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_keywords.Contains(keyword); }
        /// <summary>
        /// Does nothing here, unlike Unity, which loads and compiles the shader variants.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> m_props = new Dictionary<int, object>();
        readonly HashSet<string> m_keywords = new HashSet<string>();
        readonly Dictionary<string, string> m_tags = new Dictionary<string, string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; renderQueue = source.renderQueue; }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount { get { return 1; } }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public string[] shaderKeywords { get { return new List<string>(m_keywords).ToArray(); } set { m_keywords.Clear(); if (value != null) foreach (var k in value) m_keywords.Add(k); } }

        T Get<T>(int id, T fallback) { return m_props.TryGetValue(id, out var v) && v is T t ? t : fallback; }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Unity answers from the shader's declared properties; this stub answers true only for ids
        /// already set on this material, plus "_Color" and "_MainTex", which count as present even
        /// when never set.
        /// </summary>
        public bool HasProperty(int nameID)
        {
            if (m_props.ContainsKey(nameID)) return true;
            string n = Shader.IDToName(nameID);
            return n == "_Color" || n == "_MainTex";
        }

        public void SetFloat(string name, float value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
        public float GetFloat(string name) { return Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetFloat(name, value); }
        public int GetInteger(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_props[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset "_Color" gives white and any other unset color gives clear; Unity instead
        /// returns the default declared in the shader.
        /// </summary>
        public Color GetColor(int nameID) { return Get(nameID, Shader.IDToName(nameID) == "_Color" ? Color.white : Color.clear); }
        public void SetVector(string name, Vector4 value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { m_props[nameID] = value; }
        public Vector4 GetVector(string name) { return Get(Shader.PropertyToID(name), Vector4.zero); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_props[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public void SetFloatArray(string name, float[] values) { m_props[Shader.PropertyToID(name)] = values; }
        public void SetVectorArray(string name, Vector4[] values) { m_props[Shader.PropertyToID(name)] = values; }
        public void SetColorArray(string name, Color[] values) { m_props[Shader.PropertyToID(name)] = values; }
        public void SetTexture(string name, Texture value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_props[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_props.TryGetValue(nameID, out var v) ? v as Texture : null; }
        public void SetTextureOffset(string name, Vector2 value) { m_props[Shader.PropertyToID(name + "_ST_Offset")] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { SetTextureOffset(Shader.IDToName(nameID), value); }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST_Offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { m_props[Shader.PropertyToID(name + "_ST_Scale")] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { SetTextureScale(Shader.IDToName(nameID), value); }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST_Scale"), Vector2.one); }
        public string[] GetTexturePropertyNames()
        {
            var list = new List<string>();
            foreach (var kv in m_props) if (kv.Value is Texture) list.Add(Shader.IDToName(kv.Key));
            return list.ToArray();
        }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string val) { m_tags[tag] = val; }
        public string GetTag(string tag, bool searchFallbacks) { return GetTag(tag, searchFallbacks, ""); }
        /// <summary>
        /// The searchFallbacks argument is ignored and only tags set through SetOverrideTag are
        /// found, unlike Unity, which also reads the shader's own tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) { return m_tags.TryGetValue(tag, out var v) ? v : defaultValue; }
        /// <summary>
        /// Activates nothing and always reports success.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        public void SetShaderPassEnabled(string passName, bool enabled) { }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_props) m_props[kv.Key] = kv.Value;
            foreach (var k in mat.m_keywords) m_keywords.Add(k);
        }

        internal override Object CloneAsset()
        {
            var m = new Material(this);
            // Properties set on this copy are not kept in sync with the source afterwards, as the
            // copy holds its own dictionaries.
            m.name = name + "(Clone)";
            return m;
        }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_props = new Dictionary<int, object>();
        public bool isEmpty { get { return m_props.Count == 0; } }
        public void Clear() { m_props.Clear(); }
        public void SetFloat(string name, float value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { m_props[nameID] = value; }
        public void SetColor(string name, Color value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_props[nameID] = value; }
        public void SetVector(string name, Vector4 value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(string name, Texture value) { m_props[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { m_props[nameID] = value; }
        public float GetFloat(string name) { return m_props.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0f; }
        public Color GetColor(string name) { return m_props.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : Color.clear; }
        public Texture GetTexture(string name) { return m_props.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null; }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        int[] m_triangles = new int[0];
        readonly List<string> m_blendShapes = new List<string>();

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value ?? new Vector3[0]; RecalculateBounds(); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = value ?? new int[0]; } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public int vertexCount { get { return m_vertices.Length; } }
        public int subMeshCount { get; set; } = 1;
        /// <summary>
        /// Always true, and UploadMeshData ignores markNoLongerReadable, whereas in Unity a mesh
        /// uploaded with that flag stops being readable.
        /// </summary>
        public bool isReadable { get { return true; } }
        public int blendShapeCount { get { return m_blendShapes.Count; } }
        public Rendering.IndexFormat indexFormat { get; set; }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (var v in m_vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            for (int i = 0; i + 2 < m_triangles.Length; i += 3)
            {
                int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
                var f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>
        /// Empty here, unlike Unity, which computes tangents from the normals and first UV channel,
        /// so tangents keep whatever was last assigned.
        /// </summary>
        public void RecalculateTangents() { }
        public void Clear() { Clear(true); }
        /// <summary>
        /// keepVertexLayout is ignored, and tangents, uv2, colors32, bone weights, bind poses and
        /// blend shapes survive the clear, unlike Unity, which clears all vertex and index data.
        /// </summary>
        public void Clear(bool keepVertexLayout) { m_vertices = new Vector3[0]; m_triangles = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; bounds = default(Bounds); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        /// <summary>
        /// The submesh argument is ignored and these replace the one shared index array, so
        /// GetTriangles and GetIndices return the same indices for every submesh; SetIndices also
        /// ignores the topology.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { m_triangles = triangles; }
        public void SetTriangles(List<int> triangles, int submesh) { m_triangles = triangles.ToArray(); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { m_triangles = indices; }
        public int[] GetTriangles(int submesh) { return triangles; }
        public int[] GetIndices(int submesh) { return triangles; }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
        public string GetBlendShapeName(int shapeIndex) { return m_blendShapes[shapeIndex]; }
        public int GetBlendShapeIndex(string blendShapeName) { return m_blendShapes.IndexOf(blendShapeName); }
        /// <summary>
        /// Only the shape name is recorded; the frame weight and the delta arrays are discarded,
        /// unlike Unity, which stores the frame.
        /// </summary>
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) { if (!m_blendShapes.Contains(shapeName)) m_blendShapes.Add(shapeName); }
        public void ClearBlendShapes() { m_blendShapes.Clear(); }
        /// <summary>
        /// Empty here, unlike Unity, which writes the combined meshes into this one.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine) { }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct BoneWeight
    {
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox = 0, Custom = 1 }
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0, Front = 1, Back = 2 }
    public enum GraphicsDeviceType { Null = 4, Direct3D11 = 2, OpenGLCore = 17, Vulkan = 21, Metal = 16, OpenGLES3 = 11 }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        /// <summary>
        /// Returns the assigned asset directly, unlike Unity, where a render pipeline set for the
        /// active quality level takes precedence.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline { get { return renderPipelineAsset; } }
    }

    public abstract class RenderPipelineAsset : ScriptableObject { }
}
