// Part of the plain engine stand-in: the base of every engine object (identity, destroy, instantiate, find).
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_nextId;
        readonly int m_instanceId = System.Threading.Interlocked.Increment(ref s_nextId);
        string m_name = "";
        internal bool m_destroyed;
        internal bool m_destroyPending;

        public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_instanceId; }

        public override int GetHashCode() { return m_instanceId; }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (other != null && o == null) return false;
            return this == o;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // as in the engine, a component on no object (made with new) is null too
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed || o is Component c && c.m_gameObject == null; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- destroy ----

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t <= 0f)
            {
                if (obj.m_destroyPending) return;
                obj.m_destroyPending = true;
                // as in the engine, the object goes (OnDisable, OnDestroy) at the end of the frame
                EngineLoop.QueueDestroy(obj, 0f);
            }
            else EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

        /// <summary>
        /// This stub ignores allowDestroyingAssets and destroys any object at once. Unity refuses
        /// to destroy an asset with an error unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject;
            if (go == null && target is Component c) go = c.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original) { return Instantiate(original, null, false); }

        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        // Copies an object that is not part of a GameObject (assets, ScriptableObjects): its fields, shallowly.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_destroyed = false;
            copy.m_destroyPending = false;
            copy.name = name + "(Clone)";
            return copy;
        }

        // ---- find ----

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T), false); }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object { return (T)FindObjectOfType(typeof(T), includeInactive); }

        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EngineLoop.World.FindObjects(type, includeInactive)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType<T>(false); }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.World.FindObjects(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var list = new List<Object>(EngineLoop.World.FindObjects(type, includeInactive));
            var arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return (Object[])arr;
        }
    }
}
