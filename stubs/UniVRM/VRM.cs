// Stand-in for UniVRM's VRM layer (namespace VRM): VRMData checks a glTF for its VRM extension; the importer
// context turns it into engine objects: one GameObject per glTF node with its name and local transform (glTF's
// right-handed axes mirrored on X, as the engine is left-handed), a renderer per mesh node holding that mesh's
// materials (made from material descriptors, with the textures decoded by the texture deserializer), hidden
// until ShowMeshes, and on the root the animator, the blend shape proxy and the first-person bone. No mesh geometry is built.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UniGLTF;
using UnityEngine;
using VRMShaders;

namespace VRM
{
    public enum BlendShapePreset
    {
        Unknown, Neutral, A, I, U, E, O, Blink, Joy, Angry, Sorrow, Fun, LookUp, LookDown, LookLeft, LookRight, Blink_L, Blink_R,
    }

    public struct BlendShapeKey : IEquatable<BlendShapeKey>
    {
        private BlendShapeKey(string name, BlendShapePreset preset)
        {
            Name = name;
            Preset = preset;
        }

        public string Name { get; }
        public BlendShapePreset Preset { get; }

        public static BlendShapeKey CreateFromPreset(BlendShapePreset preset)
        {
            return new BlendShapeKey(preset.ToString(), preset);
        }

        public bool Equals(BlendShapeKey other)
        {
            return Preset == other.Preset && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is BlendShapeKey && Equals((BlendShapeKey)obj);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToUpperInvariant().GetHashCode();
        }
    }

    /// <summary>The model's blend shape weights by key (0 until set).</summary>
    public class VRMBlendShapeProxy : MonoBehaviour
    {
        private readonly Dictionary<BlendShapeKey, float> values = new Dictionary<BlendShapeKey, float>();

        public void ImmediatelySetValue(BlendShapeKey key, float value)
        {
            // Only stores the weight, which GetValue then returns; UniVRM's proxy also applies it
            // at once to the model's mesh blend shapes, but here no renderer or mesh is touched.
            values[key] = value;
        }

        public void ImmediatelySetValue(BlendShapePreset preset, float value)
        {
            ImmediatelySetValue(BlendShapeKey.CreateFromPreset(preset), value);
        }

        public float GetValue(BlendShapeKey key)
        {
            float value;
            return values.TryGetValue(key, out value) ? value : 0f;
        }
    }

    public class VRMFirstPerson : MonoBehaviour
    {
        public Transform FirstPersonBone;
    }

    public class VRMMetaObject : ScriptableObject
    {
        public string Title;
        public string Version;
        public string Author;
    }

    /// <summary>The "VRM" extension of the glTF's root.</summary>
    public class glTF_VRM_extensions
    {
        internal JObject Json;
    }

    public class VRMData
    {
        /// <summary>Refuses glTF without the VRM extension.</summary>
        public VRMData(GltfData data)
        {
            Data = data;
            var vrm = data.GLTF.Json.SelectToken("extensions.VRM") as JObject;
            if (vrm == null) {
                throw new FormatException("not a VRM: the glTF has no VRM extension");
            }
            VrmExtension = new glTF_VRM_extensions { Json = vrm };
        }

        public GltfData Data { get; }
        public glTF_VRM_extensions VrmExtension { get; }
    }

    /// <summary>Material descriptors from the glTF material and the VRM extension's material properties.</summary>
    public sealed class VRMMaterialDescriptorGenerator : IMaterialDescriptorGenerator
    {
        private readonly glTF_VRM_extensions vrm;

        public VRMMaterialDescriptorGenerator(glTF_VRM_extensions vrm)
        {
            this.vrm = vrm;
        }

        public MaterialDescriptor Get(GltfData data, int i)
        {
            JToken material = data.GLTF.Json["materials"]?[i];
            string name = (string)material?["name"] ?? "material_" + i;
            var textures = new Dictionary<string, TextureDescriptor>();
            var floats = new Dictionary<string, float>();
            var colors = new Dictionary<string, Color>();
            var vectors = new Dictionary<string, Vector4>();
            string shader = "Standard";
            int? queue = null;

            JToken properties = null;
            foreach (JToken p in vrm.Json["materialProperties"] as JArray ?? new JArray()) {
                if ((string)p["name"] == name) {
                    properties = p;
                }
            }
            if (properties != null && (string)properties["shader"] != "VRM_USE_GLTFSHADER") {
                shader = (string)properties["shader"] ?? shader;
                queue = (int?)properties["renderQueue"];
                foreach (JProperty p in (properties["floatProperties"] as JObject)?.Properties() ?? new JProperty[0]) {
                    floats[p.Name] = (float)p.Value;
                }
                foreach (JProperty p in (properties["textureProperties"] as JObject)?.Properties() ?? new JProperty[0]) {
                    JToken st = properties["vectorProperties"]?[p.Name];
                    Vector2 offset = st != null ? new Vector2((float)st[0], (float)st[1]) : Vector2.zero;
                    Vector2 scale = st != null ? new Vector2((float)st[2], (float)st[3]) : Vector2.one;
                    textures[p.Name] = new TextureDescriptor((int)p.Value, offset, scale);
                }
                foreach (JProperty p in (properties["vectorProperties"] as JObject)?.Properties() ?? new JProperty[0]) {
                    if (!textures.ContainsKey(p.Name) && p.Value is JArray v && v.Count == 4) {
                        vectors[p.Name] = new Vector4((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
                    }
                }
            }
            else if (material != null) {
                JToken pbr = material["pbrMetallicRoughness"];
                if (pbr?["baseColorTexture"]?["index"] != null) {
                    textures["_MainTex"] = new TextureDescriptor((int)pbr["baseColorTexture"]["index"], Vector2.zero, Vector2.one);
                }
                if (pbr?["baseColorFactor"] is JArray c && c.Count == 4) {
                    colors["_Color"] = new Color((float)c[0], (float)c[1], (float)c[2], (float)c[3]);
                }
            }
            return new MaterialDescriptor(name, shader, queue, textures, floats, colors, vectors, new List<Action<Material>>());
        }
    }

    public class VRMImporterContext : IDisposable
    {
        private readonly VRMData data;
        private readonly ITextureDeserializer textureDeserializer;
        private readonly IMaterialDescriptorGenerator materialDescriptorGenerator;

        public VRMImporterContext(VRMData data, ITextureDeserializer textureDeserializer = null, IMaterialDescriptorGenerator materialDescriptorGenerator = null)
        {
            this.data = data;
            this.textureDeserializer = textureDeserializer ?? new ImageTextureDeserializer();
            this.materialDescriptorGenerator = materialDescriptorGenerator ?? new VRMMaterialDescriptorGenerator(data.VrmExtension);
        }

        public VRMMetaObject ReadMeta(bool createThumbnail = false)
        {
            JToken meta = data.VrmExtension.Json["meta"];
            // createThumbnail is ignored and only title, version and author are read. UniVRM's
            // ReadMeta also loads the thumbnail texture when asked and fills the other meta
            // fields.
            var result = ScriptableObject.CreateInstance<VRMMetaObject>();
            result.Title = (string)meta?["title"];
            result.Version = (string)meta?["version"];
            result.Author = (string)meta?["author"];
            return result;
        }

        public async Task<RuntimeGltfInstance> LoadAsync(IAwaitCaller awaitCaller = null)
        {
            awaitCaller = awaitCaller ?? new RuntimeOnlyAwaitCaller();
            JObject json = data.Data.GLTF.Json;

            var textures = new List<Texture2D>();
            foreach (glTFTexture texture in data.Data.GLTF.textures) {
                byte[] image = null;
                JToken imageJson = texture.source >= 0 ? json["images"]?[texture.source] : null;
                if (imageJson?["bufferView"] != null) {
                    image = data.Data.GetBufferViewBytes((int)imageJson["bufferView"]);
                }
                textures.Add(await textureDeserializer.LoadTextureAsync(new DeserializingTextureInfo(image, true, VRMShaders.ColorSpace.sRGB), awaitCaller));
            }

            var materials = new List<Material>();
            int materialCount = (json["materials"] as JArray)?.Count ?? 0;
            for (int i = 0; i < materialCount; i++) {
                MaterialDescriptor descriptor = materialDescriptorGenerator.Get(data.Data, i);
                var material = new Material(Shader.Find(descriptor.ShaderName)) { name = descriptor.Name };
                if (descriptor.RenderQueue.HasValue) {
                    material.renderQueue = descriptor.RenderQueue.Value;
                }
                foreach (KeyValuePair<string, TextureDescriptor> slot in descriptor.TextureSlots) {
                    if (slot.Value.TextureIndex >= 0 && slot.Value.TextureIndex < textures.Count) {
                        material.SetTexture(slot.Key, textures[slot.Value.TextureIndex]);
                    }
                    material.SetTextureOffset(slot.Key, slot.Value.Offset);
                    material.SetTextureScale(slot.Key, slot.Value.Scale);
                }
                foreach (KeyValuePair<string, float> value in descriptor.FloatValues) material.SetFloat(value.Key, value.Value);
                foreach (KeyValuePair<string, Color> value in descriptor.Colors) material.SetColor(value.Key, value.Value);
                foreach (KeyValuePair<string, Vector4> value in descriptor.Vectors) material.SetVector(value.Key, value.Value);
                foreach (Action<Material> action in descriptor.Actions) action(material);
                materials.Add(material);
                await awaitCaller.NextFrame();
            }

            var root = new GameObject(string.IsNullOrEmpty(data.Data.TargetPath) ? "VRM" : System.IO.Path.GetFileNameWithoutExtension(data.Data.TargetPath));
            var nodes = new List<Transform>();
            var nodeJson = json["nodes"] as JArray ?? new JArray();
            foreach (JToken node in nodeJson) {
                var go = new GameObject((string)node["name"] ?? "node_" + nodes.Count);
                Transform t = go.transform;
                if (node["translation"] is JArray p) t.localPosition = new Vector3(-(float)p[0], (float)p[1], (float)p[2]);
                if (node["rotation"] is JArray r) t.localRotation = new Quaternion((float)r[0], -(float)r[1], -(float)r[2], (float)r[3]);
                if (node["scale"] is JArray s) t.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
                if (node["mesh"] != null) {
                    Renderer renderer = node["skin"] != null ? (Renderer)go.AddComponent<SkinnedMeshRenderer>() : go.AddComponent<MeshRenderer>();
                    var meshMaterials = new List<Material>();
                    foreach (JToken primitive in json["meshes"]?[(int)node["mesh"]]?["primitives"] as JArray ?? new JArray()) {
                        int m = (int?)primitive["material"] ?? -1;
                        if (m >= 0 && m < materials.Count) meshMaterials.Add(materials[m]);
                    }
                    renderer.sharedMaterials = meshMaterials.ToArray();
                    renderer.enabled = false;
                }
                nodes.Add(t);
            }
            var parented = new HashSet<int>();
            for (int i = 0; i < nodeJson.Count; i++) {
                foreach (JToken child in nodeJson[i]["children"] as JArray ?? new JArray()) {
                    nodes[(int)child].SetParent(nodes[i], false);
                    parented.Add((int)child);
                }
            }
            for (int i = 0; i < nodes.Count; i++) {
                if (!parented.Contains(i)) nodes[i].SetParent(root.transform, false);
            }

            // The humanoid's animator on the root, as the importer sets up for a VRM model.
            root.AddComponent<Animator>();
            root.AddComponent<VRMBlendShapeProxy>();
            int? bone = (int?)data.VrmExtension.Json.SelectToken("firstPerson.firstPersonBone");
            root.AddComponent<VRMFirstPerson>().FirstPersonBone = bone.HasValue && bone.Value >= 0 && bone.Value < nodes.Count ? nodes[bone.Value] : root.transform;
            return root.AddComponent<RuntimeGltfInstance>();
        }

        /// <summary>
        /// Empty here, so the textures and materials made by LoadAsync are left alive. UniVRM's
        /// importer disposes the resources it made that were not handed over to the loaded
        /// instance.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>The default texture deserializer: PNG/JPEG bytes through the engine's image loading.</summary>
        private sealed class ImageTextureDeserializer : ITextureDeserializer
        {
            public async Task<Texture2D> LoadTextureAsync(DeserializingTextureInfo textureInfo, IAwaitCaller awaitCaller)
            {
                var texture = new Texture2D(2, 2, TextureFormat.ARGB32, textureInfo.UseMipmap, textureInfo.ColorSpace == VRMShaders.ColorSpace.Linear);
                if (textureInfo.ImageData != null) {
                    texture.LoadImage(textureInfo.ImageData);
                }
                await awaitCaller.NextFrame();
                return texture;
            }
        }
    }
}
