// Stand-in for UniVRM's glTF layer (UniGLTF) and its JSON tree (UniJSON): GlbLowLevelParser reads a GLB container
// (the "glTF" header, the JSON chunk and the binary chunk) into GltfData, whose glTF keeps the texture list with
// each texture's image source and extensions; a texture's extensions are read as UniJSON nodes.
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace UniJSON
{
    /// <summary>JSON text of a node.</summary>
    public struct Utf8String
    {
        private readonly string text;

        public Utf8String(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text ?? string.Empty;
        }
    }

    public struct JsonValue
    {
        private readonly JToken token;

        public JsonValue(JToken token)
        {
            this.token = token;
        }

        /// <summary>The node's JSON text as it stands in the file (compact).</summary>
        public Utf8String Segment { get { return new Utf8String(token == null ? string.Empty : token.ToString(Formatting.None)); } }

        public string GetString()
        {
            return token == null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        }
    }

    public class JsonNode
    {
        private readonly JToken token;

        public JsonNode(JToken token)
        {
            this.token = token;
        }

        public JsonValue Value { get { return new JsonValue(token); } }

        /// <summary>The members of an object node: key nodes (strings) with their value nodes.</summary>
        public IEnumerable<KeyValuePair<JsonNode, JsonNode>> ObjectItems()
        {
            var obj = token as JObject;
            if (obj == null) {
                throw new InvalidOperationException("not an object");
            }
            foreach (JProperty property in obj.Properties()) {
                yield return new KeyValuePair<JsonNode, JsonNode>(new JsonNode(new JValue(property.Name)), new JsonNode(property.Value));
            }
        }
    }
}

namespace UniGLTF
{
    public class glTFExtension
    {
    }

    /// <summary>Extensions as read from a file.</summary>
    public class glTFExtensionImport : glTFExtension
    {
        private readonly UniJSON.JsonNode node;

        public glTFExtensionImport(JObject json)
        {
            node = new UniJSON.JsonNode(json);
        }

        public IEnumerable<KeyValuePair<UniJSON.JsonNode, UniJSON.JsonNode>> ObjectItems()
        {
            return node.ObjectItems();
        }
    }

    public class glTFTexture
    {
        public int sampler = -1;
        public int source = -1;
        public glTFExtension extensions;
    }

    public class glTF
    {
        public List<glTFTexture> textures = new List<glTFTexture>();

        /// <summary>The whole JSON chunk, for the rest of the loader.</summary>
        internal JObject Json;
    }

    public sealed class GltfData : IDisposable
    {
        internal GltfData(string targetPath, glTF gltf, byte[] bin)
        {
            TargetPath = targetPath;
            GLTF = gltf;
            Bin = bin;
        }

        public string TargetPath { get; private set; }
        public glTF GLTF { get; private set; }
        internal byte[] Bin { get; private set; }

        /// <summary>The bytes of a buffer view in the binary chunk (buffer 0).</summary>
        internal byte[] GetBufferViewBytes(int index)
        {
            var views = GLTF.Json["bufferViews"] as JArray;
            if (views == null || index < 0 || index >= views.Count || Bin == null) {
                return null;
            }
            JToken view = views[index];
            int offset = (int?)view["byteOffset"] ?? 0;
            int length = (int)view["byteLength"];
            if (offset + length > Bin.Length) {
                throw new FormatException("buffer view " + index + " runs past the binary chunk");
            }
            var bytes = new byte[length];
            Buffer.BlockCopy(Bin, offset, bytes, 0, length);
            return bytes;
        }

        public void Dispose()
        {
            Bin = null;
        }
    }

    public sealed class GlbLowLevelParser
    {
        private const uint ChunkJson = 0x4E4F534A;
        private const uint ChunkBin = 0x004E4942;

        private readonly string path;
        private readonly byte[] bytes;

        public GlbLowLevelParser(string path, byte[] bytes)
        {
            this.path = path;
            this.bytes = bytes;
        }

        /// <summary>Reads the GLB container; a file that is not GLB 2 or has no JSON chunk is refused.</summary>
        public GltfData Parse()
        {
            if (bytes == null || bytes.Length < 20 || Encoding.ASCII.GetString(bytes, 0, 4) != "glTF") {
                throw new FormatException("not a GLB file");
            }
            uint version = BitConverter.ToUInt32(bytes, 4);
            if (version != 2) {
                throw new FormatException("unknown GLB version " + version);
            }
            int length = (int)Math.Min(BitConverter.ToUInt32(bytes, 8), (uint)bytes.Length);
            string json = null;
            byte[] bin = null;
            for (int pos = 12; pos + 8 <= length;) {
                int chunkLength = (int)BitConverter.ToUInt32(bytes, pos);
                uint chunkType = BitConverter.ToUInt32(bytes, pos + 4);
                pos += 8;
                if (chunkLength < 0 || pos + chunkLength > length) {
                    throw new FormatException("GLB chunk runs past the end of the file");
                }
                if (chunkType == ChunkJson && json == null) {
                    json = Encoding.UTF8.GetString(bytes, pos, chunkLength);
                }
                else if (chunkType == ChunkBin && bin == null) {
                    bin = new byte[chunkLength];
                    Buffer.BlockCopy(bytes, pos, bin, 0, chunkLength);
                }
                pos += chunkLength;
            }
            if (json == null) {
                throw new FormatException("GLB has no JSON chunk");
            }
            var gltf = new glTF { Json = JObject.Parse(json) };
            var textures = gltf.Json["textures"] as JArray;
            if (textures != null) {
                foreach (JToken texture in textures) {
                    gltf.textures.Add(new glTFTexture {
                        sampler = (int?)texture["sampler"] ?? -1,
                        source = (int?)texture["source"] ?? -1,
                        extensions = texture["extensions"] is JObject ext ? new glTFExtensionImport(ext) : null,
                    });
                }
            }
            return new GltfData(path, gltf, bin);
        }
    }

    public interface IMaterialDescriptorGenerator
    {
        VRMShaders.MaterialDescriptor Get(GltfData data, int i);
    }

    /// <summary>The root of a loaded model; its renderers stay hidden until ShowMeshes.</summary>
    public class RuntimeGltfInstance : MonoBehaviour
    {
        public void ShowMeshes()
        {
            foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true)) {
                renderer.enabled = true;
            }
        }
    }
}
