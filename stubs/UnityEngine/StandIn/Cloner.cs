// Part of the plain engine stand-in: Object.Instantiate's copy of a GameObject hierarchy (serialized fields copied,
// references inside the copied hierarchy pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.CloneAsset();
                if (copy is ScriptableObject) EngineLoop.World.AddOther(copy);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component src && !(src is Transform)) CopyFields(src, (Component)kv.Value, map);

            var t = root.transform;
            if (position.HasValue)
            {
                if (parent != null) t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldSpace) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
            }
            else { t.localPosition = srcGo.transform.position; t.localRotation = srcGo.transform.rotation; }

            // the copies come alive together, as in the engine: Awake/OnEnable once everything is in place
            if (root.activeInHierarchy) Lifecycle.HierarchyActiveChanged(root, true);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform srt) ((RectTransform)go.transform).CopyLayout(srt);
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = go.CreateComponent(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
                map[c] = copy;
            }
            foreach (var child in src.transform.m_children)
            {
                var cgo = CopyTree(child.gameObject, map);
                cgo.transform.m_parent = go.transform;
                go.transform.m_children.Add(cgo.transform);
            }
            return go;
        }

        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(FieldFlags))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !Attribute.IsDefined(f, typeof(SerializeField))) continue;
                    yield return f;
                }
        }

        // As the engine's serializer does for a new script component: a serialized string, array, list or
        // [Serializable] class field left null comes up empty, never null (object references stay null).
        internal static void FillSerializedDefaults(object target, Type stopAt, int depth)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType(), stopAt))
            {
                if (f.GetValue(target) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !t.IsAbstract && Attribute.IsDefined(t, typeof(SerializableAttribute)) && !typeof(Object).IsAssignableFrom(t)
                         && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(t);
                    FillSerializedDefaults(value, typeof(object), depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // the stand-in's own components: the fields they declare, less run-time state (readonly, [NonSerialized], events)
            var chain = new List<Type>();
            for (var t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                if (t.Assembly == typeof(Object).Assembly) chain.Add(t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(FieldFlags))
                    if (!f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            foreach (var f in SerializedFields(src.GetType(), typeof(MonoBehaviour)))
                if (f.DeclaringType.Assembly != typeof(Object).Assembly) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is ICloneOnInstantiate c) return c.CloneForInstantiate();
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || depth > 10) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsValueType || type.IsSerializable && !(v is Delegate))
            {
                if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return v;
                object copy;
                try { copy = Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { return v; }
                foreach (var f in SerializedFields(type, null)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            // A value of a class type that is not [Serializable] (and is no engine object, event,
            // array or list) comes back as the very same reference, so the original and the copy
            // share it; in Unity such a field is not serialized and the copy keeps the value its
            // own initializer gives.
            return v;
        }
    }

    // Values of the stand-in that Instantiate copies in their own way (events: listeners added at run time are not copied).
    internal interface ICloneOnInstantiate
    {
        object CloneForInstantiate();
    }
}
