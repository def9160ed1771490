// Part of the plain engine stand-in: prefab assets for Resources.Load. The engine's prefab files are not read: such a
// prefab is a text file <path>.prefab.json in a Resources folder describing a GameObject tree:
//   {"name": "Root", "active": true, "rect": false,
//    "components": [{"m_Script": "Namespace.TypeName", "field": value, ..., "m_Refs": {"refField": "Child/Path", "listField": ["A", "B"]}}],
//    "children": [ {...same form...} ]}
// Inside "m_Refs", {"field": {...}} or {"list": [{...}, ...]} gives the refs of a serializable value or of each item.
// A component's plain serialized values are set with JsonUtility.FromJsonOverwrite; "m_Refs" names object-reference
// fields and the objects (paths inside the prefab, "" the root) they point at: a GameObject, its Transform or its
// component of the field's type; "@Path" names an asset in a Resources folder instead (or else in a loaded asset bundle,
// as a bundle's scene names the bundle's assets), "@Path:Group" a group of the audio mixer asset at Path. A node's
// "UnityEngine.Transform" entry places it ("m_localPosition", "m_localRotation", "m_localScale"). Resources.Load gives
// the template: it is kept out of the scene (no Awake, no Update, not found by Find/FindObjectOfType, not destroyed by
// a scene load); Instantiate copies it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    internal static class PrefabAsset
    {
        const string Extension = ".prefab.json";

        class NodeHeader
        {
            public string name = "GameObject";
            public bool active = true;
            public bool rect;
            public string tag;
            public int layer;
        }

        class ComponentHeader
        {
            public string m_Script;
        }

        class StringBox
        {
            public string v;
        }

        static readonly Dictionary<string, GameObject> s_loaded = new Dictionary<string, GameObject>();

        /// <summary>The prefab at path in the first root that has one, as a GameObject or the root's component of systemType; else null.</summary>
        internal static Object Load(IEnumerable<string> roots, string path, Type systemType)
        {
            foreach (var root in roots)
            {
                string file = Path.GetFullPath(Path.Combine(root, path + Extension));
                if (!File.Exists(file)) continue;
                if (!s_loaded.TryGetValue(file, out var go) || go == null)
                    s_loaded[file] = go = Template(File.ReadAllText(file), file);
                return As(go, systemType);
            }
            return null;
        }

        /// <summary>The template built from a prefab tree's JSON text (where: the file or bundle named in warnings).</summary>
        internal static GameObject Template(string json, string where)
        {
            var fixups = new List<KeyValuePair<Component, string>>();
            var go = Build(json, fixups, where);
            foreach (var f in fixups) SetRefs(f.Key, f.Value, go, where);
            return go;
        }

        /// <summary>The template as a GameObject, or its root's component of systemType; else null.</summary>
        internal static Object As(GameObject go, Type systemType)
        {
            if (systemType.IsInstanceOfType(go)) return go;
            return typeof(Component).IsAssignableFrom(systemType) ? go.GetComponent(systemType) : null;
        }

        static GameObject Build(string json, List<KeyValuePair<Component, string>> fixups, string file)
        {
            var h = JsonUtility.FromJson<NodeHeader>(json);
            var go = new GameObject(h.name, h.rect, h.active);
            if (!string.IsNullOrEmpty(h.tag)) go.tag = h.tag;
            go.layer = h.layer;
            var members = Members(json);
            if (members.TryGetValue("components", out var comps))
                foreach (var c in Items(comps))
                {
                    string typeName = JsonUtility.FromJson<ComponentHeader>(c).m_Script;
                    var type = FindType(typeName);
                    if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                    {
                        Debug.LogWarning("Resources: " + file + " names no component type (\"" + typeName + "\")");
                        continue;
                    }
                    var comp = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.CreateComponent(type);
                    if (comp is MonoBehaviour && type.Assembly != typeof(Object).Assembly) Cloner.FillSerializedDefaults(comp, typeof(MonoBehaviour), 0);
                    JsonUtility.FromJsonOverwrite(c, comp);
                    if (Members(c).TryGetValue("m_Refs", out var refs)) fixups.Add(new KeyValuePair<Component, string>(comp, refs));
                }
            if (members.TryGetValue("children", out var children))
                foreach (var child in Items(children))
                {
                    var cgo = Build(child, fixups, file);
                    cgo.transform.m_parent = go.transform;
                    go.transform.m_children.Add(cgo.transform);
                }
            // a template, not a scene object
            EngineLoop.World.Remove(go);
            foreach (var comp in go.m_components) EngineLoop.World.RemoveComponent(comp);
            return go;
        }

        // refs of a component, or of a [Serializable] class/struct value inside one ("field": {...} or "list": [{...}, ...]:
        // the refs of that value or of each item, kept with its plain values); returns the value (a struct is a copy)
        static object SetRefs(object comp, string refs, GameObject root, string file)
        {
            foreach (var kv in Members(refs))
            {
                FieldInfoOrNull(comp.GetType(), kv.Key, out var field);
                if (field == null) { Debug.LogWarning("Resources: " + file + ": " + comp.GetType().Name + " has no field " + kv.Key); continue; }
                var ft = field.FieldType;
                var et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                if (kv.Value.StartsWith("{")) { field.SetValue(comp, SetRefs(field.GetValue(comp) ?? Activator.CreateInstance(ft), kv.Value, root, file)); continue; }
                if (et == null) { field.SetValue(comp, Resolve(root, Text(kv.Value), ft, file)); continue; }
                var items = new List<object>();
                var old = field.GetValue(comp) as IList;
                foreach (var item in Items(kv.Value))
                    items.Add(!item.StartsWith("{") ? Resolve(root, Text(item), et, file)
                        : SetRefs(old != null && items.Count < old.Count ? old[items.Count] : Activator.CreateInstance(et), item, root, file));
                IList value = ft.IsArray ? (IList)Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(ft);
                for (int i = 0; i < items.Count; i++)
                    if (ft.IsArray) value[i] = items[i]; else value.Add(items[i]);
                field.SetValue(comp, value);
            }
            return comp;
        }

        static void FieldInfoOrNull(Type type, string name, out System.Reflection.FieldInfo field)
        {
            field = null;
            foreach (var f in Cloner.SerializedFields(type, typeof(object)))
                if (f.Name == name) field = f;
        }

        static Object Resolve(GameObject root, string path, Type type, string file)
        {
            if (path != null && path.StartsWith("@"))
            {
                int colon = path.IndexOf(':');
                var asset = Resources.Load(colon < 0 ? path.Substring(1) : path.Substring(1, colon - 1), colon < 0 ? type : typeof(Audio.AudioMixer));
                if (asset == null && colon < 0) asset = AssetBundle.LoadedAsset(path.Substring(1), type);
                if (colon >= 0) asset = asset == null ? null : Array.Find(((Audio.AudioMixer)asset).FindMatchingGroups(""), g => g.name == path.Substring(colon + 1));
                if (asset == null) Debug.LogWarning("Resources: " + file + ": no " + type.Name + " at \"" + path + "\"");
                return asset;
            }
            var t = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
            Object o = t == null ? null : type == typeof(GameObject) ? (Object)t.gameObject : t.gameObject.GetComponent(type);
            if (o == null) Debug.LogWarning("Resources: " + file + ": no " + type.Name + " at \"" + path + "\"");
            return o;
        }

        static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name);
                if (t != null) return t;
            }
            // as the engine knows every script of the build: also a type of an assembly the loaded ones refer to that no code has used yet
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var reference in asm.GetReferencedAssemblies())
                {
                    Type t = null;
                    try { t = System.Reflection.Assembly.Load(reference).GetType(name); }
                    catch (IOException) { }
                    if (t != null) return t;
                }
            return null;
        }

        internal static string Text(string jsonString) { return JsonUtility.FromJson<StringBox>("{\"v\":" + jsonString + "}").v; }

        // ---- the raw text of a JSON object's members and an array's items (values are read by JsonUtility) ----

        internal static Dictionary<string, string> Members(string obj)
        {
            var result = new Dictionary<string, string>();
            int i = Skip(obj, 0);
            if (i >= obj.Length || obj[i] != '{') return result;
            i = Skip(obj, i + 1);
            while (i < obj.Length && obj[i] != '}')
            {
                int keyEnd = ValueEnd(obj, i);
                if (keyEnd == i) break; // not JSON
                string key = Text(obj.Substring(i, keyEnd - i));
                i = Skip(obj, keyEnd);
                i = Skip(obj, i + 1); // ':'
                int end = ValueEnd(obj, i);
                result[key] = obj.Substring(i, end - i);
                i = Skip(obj, end);
                if (i < obj.Length && obj[i] == ',') i = Skip(obj, i + 1);
            }
            return result;
        }

        internal static List<string> Items(string arr)
        {
            var result = new List<string>();
            int i = Skip(arr, 0);
            if (i >= arr.Length || arr[i] != '[') return result;
            i = Skip(arr, i + 1);
            while (i < arr.Length && arr[i] != ']')
            {
                int end = ValueEnd(arr, i);
                if (end == i) break; // not JSON
                result.Add(arr.Substring(i, end - i));
                i = Skip(arr, end);
                if (i < arr.Length && arr[i] == ',') i = Skip(arr, i + 1);
            }
            return result;
        }

        static int Skip(string s, int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            return i;
        }

        static int ValueEnd(string s, int i)
        {
            if (s[i] == '"')
            {
                for (i++; i < s.Length && s[i] != '"'; i++) if (s[i] == '\\') i++;
                return i + 1;
            }
            if (s[i] == '{' || s[i] == '[')
            {
                int depth = 0;
                for (; i < s.Length; i++)
                {
                    char c = s[i];
                    if (c == '"') { i = ValueEnd(s, i) - 1; continue; }
                    if (c == '{' || c == '[') depth++;
                    else if ((c == '}' || c == ']') && --depth == 0) return i + 1;
                }
                return i;
            }
            while (i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != ']' && !char.IsWhiteSpace(s[i])) i++;
            return i;
        }
    }
}
