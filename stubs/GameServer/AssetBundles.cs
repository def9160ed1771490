// Stand-in for the game's asset-bundle server content: bundles written in the engine stand-in's plain bundle format
// (JSON text, see the top of stubs/UnityEngine/Assets/AssetBundle.cs), held by name. The manifest bundle, named after
// the platform, is computed from them: each bundle's hash is the MD5 of its bytes, with its direct dependencies.
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class AssetBundles
    {
        /// <summary>The client's platform folder and manifest bundle name (AssetBundlePlatformType.Windows).</summary>
        public const string Platform = "Windows";

        readonly Dictionary<string, KeyValuePair<byte[], string[]>> bundles = new Dictionary<string, KeyValuePair<byte[], string[]>>();

        /// <summary>A prefab asset: a tree in the form of a .prefab.json file.</summary>
        public static JObject Prefab(JObject tree) { return new JObject { ["prefab"] = tree }; }

        /// <summary>A ScriptableObject asset: its fields in the form of an .asset.json file.</summary>
        public static JObject Asset(JObject fields) { return new JObject { ["asset"] = fields }; }

        /// <summary>Adds or replaces a bundle: assets by name (Prefab or Asset), scenes by path (prefab trees).</summary>
        public void Add(string name, JObject assets, JObject scenes = null, params string[] dependencies)
        {
            var bundle = new JObject { ["name"] = name, ["assets"] = assets ?? new JObject(), ["scenes"] = scenes ?? new JObject() };
            lock (bundles) bundles[name] = new KeyValuePair<byte[], string[]>(Encoding.UTF8.GetBytes(bundle.ToString(Newtonsoft.Json.Formatting.None)), dependencies);
        }

        /// <summary>The bytes of a bundle by name, the manifest for the platform's name; null when there is none.</summary>
        public byte[] Get(string name)
        {
            lock (bundles)
            {
                if (name == Platform) return Encoding.UTF8.GetBytes(new JObject { ["name"] = Platform, ["manifest"] = Manifest() }.ToString(Newtonsoft.Json.Formatting.None));
                return bundles.TryGetValue(name, out var b) ? b.Key : null;
            }
        }

        /// <summary>Each bundle's name and size in bytes.</summary>
        public List<KeyValuePair<string, int>> List()
        {
            lock (bundles) return bundles.Select(b => new KeyValuePair<string, int>(b.Key, b.Value.Key.Length)).ToList();
        }

        JObject Manifest()
        {
            var manifest = new JObject();
            using (var md5 = MD5.Create())
                foreach (var b in bundles)
                    manifest[b.Key] = new JObject
                    {
                        ["hash"] = string.Concat(md5.ComputeHash(b.Value.Key).Select(x => x.ToString("x2"))),
                        ["dependencies"] = new JArray(b.Value.Value.Cast<object>().ToArray()),
                    };
            return manifest;
        }
    }
}
