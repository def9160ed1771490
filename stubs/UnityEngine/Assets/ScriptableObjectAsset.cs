// Part of the plain engine stand-in: ScriptableObject assets for Resources.Load. The engine's asset files are not
// read: such an asset is a text file <path>.asset.json in a Resources folder holding the script's type name and its
// serialized fields, {"m_Script": "Namespace.TypeName", "field": value, ...}. The type is made with
// ScriptableObject.CreateInstance and its fields set with JsonUtility.FromJsonOverwrite. An engine asset type with a
// public parameterless constructor (an AnimatorOverrideController, say) is made the same way, with that constructor.
// Four engine assets are read otherwise: an audio clip, {"m_Script": "UnityEngine.AudioClip", "samples": n, "channels": c,
// "frequency": hz} (blank samples), an audio mixer, {"m_Script": "UnityEngine.Audio.AudioMixer", "groups": ["Name", ...],
// "exposed": [{"name": "Parameter", "value": v}, ...]} (its exposed parameters at their snapshot values),
// a render texture, {"m_Script": "UnityEngine.RenderTexture", "width": w, "height": h} (what a camera draws into),
// and a sprite, {"m_Script": "UnityEngine.Sprite", "width": w, "height": h} (a blank image of that size).
// A bundle's texture, {"m_Script": "UnityEngine.Texture2D", "width": w, "height": h}, is a blank texture of that size.
// A timeline also reads its tracks and clips (TimelineAsset.Read in Playables/Timeline.cs).
// As in the engine, loading the same asset again gives the same object while it lives.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    internal static class ScriptableObjectAsset
    {
        const string Extension = ".asset.json";

        class Header
        {
            public string m_Script;
            public int samples, channels = 1, frequency = 44100, width, height;
            public string[] groups = new string[0];
            public Exposed[] exposed = new Exposed[0];
        }

        [Serializable]
        class Exposed
        {
            public string name;
            public float value;
        }

        static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        /// <summary>The asset at path in the first root that has one, when it is a systemType; else null.</summary>
        internal static Object Load(IEnumerable<string> roots, string path, Type systemType)
        {
            foreach (var root in roots)
            {
                string file = Path.GetFullPath(Path.Combine(root, path + Extension));
                if (!File.Exists(file)) continue;
                if (!s_loaded.TryGetValue(file, out var asset) || asset == null)
                {
                    string json = File.ReadAllText(file);
                    var header = JsonUtility.FromJson<Header>(json);
                    string typeName = header?.m_Script;
                    asset = typeName == typeof(AudioClip).FullName ? AudioClip.Create(Path.GetFileName(path), header.samples, header.channels, header.frequency, false)
                        : typeName == typeof(Audio.AudioMixer).FullName ? new Audio.AudioMixer(header.groups)
                        : typeName == typeof(RenderTexture).FullName ? new RenderTexture(header.width, header.height, 24)
                        : typeName == typeof(Sprite).FullName ? Sprite.Create(new Texture2D(header.width, header.height), new Rect(0, 0, header.width, header.height), new Vector2(0.5f, 0.5f))
                        : string.IsNullOrEmpty(typeName) ? null : (Object)ScriptableObject.CreateInstance(typeName) ?? EngineAsset(typeName);
                    if (asset == null)
                    {
                        Debug.LogWarning("Resources: " + file + " names no ScriptableObject or engine asset type (\"" + typeName + "\")");
                        return null;
                    }
                    if (!(asset is AudioClip) && !(asset is Audio.AudioMixer) && !(asset is Sprite)) JsonUtility.FromJsonOverwrite(json, asset);
                    foreach (var parameter in header.exposed) (asset as Audio.AudioMixer)?.Expose(parameter.name, parameter.value);
                    (asset as Timeline.TimelineAsset)?.Read(json, file);
                    asset.name = Path.GetFileName(path);
                    s_loaded[file] = asset;
                }
                return systemType.IsInstanceOfType(asset) ? asset : null;
            }
            return null;
        }

        /// <summary>An engine asset of the type named, made with its public parameterless constructor; null when there is none.</summary>
        static Object EngineAsset(string typeName)
        {
            var t = typeof(Object).Assembly.GetType(typeName);
            return t != null && typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null ? (Object)Activator.CreateInstance(t) : null;
        }

        /// <summary>The ScriptableObject (or engine asset) made from its JSON text (as in an .asset.json file) and named name;
        /// null, with a warning naming where, when its type is unknown.</summary>
        internal static Object FromJson(string json, string name, string where)
        {
            var header = JsonUtility.FromJson<Header>(json);
            string typeName = header?.m_Script;
            var asset = typeName == typeof(Texture2D).FullName ? new Texture2D(header.width, header.height)
                : string.IsNullOrEmpty(typeName) ? null : (Object)ScriptableObject.CreateInstance(typeName) ?? EngineAsset(typeName);
            if (asset == null)
            {
                Debug.LogWarning("Resources: " + where + " names no ScriptableObject type (\"" + typeName + "\")");
                return null;
            }
            JsonUtility.FromJsonOverwrite(json, asset);
            (asset as Timeline.TimelineAsset)?.Read(json, where);
            asset.name = name;
            return asset;
        }
    }
}
