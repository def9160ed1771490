// Part of the plain engine stand-in: GameObject, its components and its active state.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal int m_sceneHandle;
        string m_tag = "Untagged";

        [ThreadStatic] internal static GameObject s_constructingOwner;
        [ThreadStatic] internal static Type s_constructingType;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_sceneHandle = SceneManager.s_activeHandle;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = (Transform)CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.World.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // An object made inactive for cloning: components are attached without callbacks.
        internal GameObject(string name, bool rect, bool activeSelf)
        {
            this.name = name;
            m_activeSelf = activeSelf;
            m_sceneHandle = SceneManager.s_activeHandle;
            m_transform = (Transform)CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.World.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// layer is a plain property that accepts any int. Unity reports an error for a layer
        /// outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, and null becomes "Untagged". Unity rejects a tag
        /// that is not defined in the tag manager, and CompareTag reports one.
        /// </summary>
        public string tag { get { return m_tag; } set { m_tag = value ?? "Untagged"; } }
        public bool CompareTag(string tag) { return m_tag == tag; }
        public Scene scene { get { return new Scene(m_dontDestroyOnLoad || (m_transform.root.gameObject.m_dontDestroyOnLoad) ? SceneManager.DontDestroyHandle : m_sceneHandle); } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed) return false;
                for (var t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool parentActive = m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy;
            m_activeSelf = value;
            if (parentActive) Lifecycle.HierarchyActiveChanged(this, value);
        }

        // ---- components ----

        internal Component CreateComponent(Type type)
        {
            var prev = s_constructingOwner;
            var prevType = s_constructingType;
            s_constructingOwner = this;
            s_constructingType = type;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { s_constructingOwner = prev; s_constructingType = prevType; }
            c.m_gameObject = this;
            m_components.Add(c);
            EngineLoop.World.AddComponent(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_transform is RectTransform))
                {
                    var old = m_transform;
                    var rt = (RectTransform)CreateComponent(typeof(RectTransform));
                    rt.CopyFrom(old);
                    m_components.Remove(old);
                    m_components.Remove(rt);
                    m_components.Insert(0, rt);
                    old.m_destroyed = true;
                    EngineLoop.World.RemoveComponent(old);
                    m_transform = rt;
                    return rt;
                }
                return componentType.IsInstanceOfType(m_transform) ? m_transform : null;
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
                return null;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            var c = CreateComponent(componentType);
            if (c is MonoBehaviour && componentType.Assembly != typeof(Object).Assembly) Cloner.FillSerializedDefaults(c, typeof(MonoBehaviour), 0);
            Lifecycle.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_components)
                if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components)
                if (!c.m_destroyed && c is T t) results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            var list = new List<Component>();
            foreach (var c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            return FindInChildren(this, type, includeInactive);
        }

        static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.m_activeSelf) return null;
            var c = go.GetComponent(type);
            if (c != null) return c;
            foreach (var child in go.m_transform.m_children.ToArray())
            {
                c = FindInChildren(child.m_gameObject, type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectChildren(this, includeInactive, results, true);
        }

        static void CollectChildren<T>(GameObject go, bool includeInactive, List<T> results, bool top)
        {
            if (!includeInactive && (top ? !go.activeInHierarchy : !go.m_activeSelf)) return;
            foreach (var c in go.m_components)
                if (!c.m_destroyed && c is T t) results.Add(t);
            foreach (var child in go.m_transform.m_children.ToArray())
                CollectChildren(child.m_gameObject, includeInactive, results, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectChildren(this, includeInactive, list, true);
            return list.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type) { return GetComponentInParent(type, false); }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var list = new List<T>();
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                foreach (var c in t.m_gameObject.m_components)
                    if (!c.m_destroyed && c is T x) list.Add(x);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour mb && !c.m_destroyed) any |= Lifecycle.CallMessage(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// options is ignored, so a broadcast that reaches no receiver logs nothing. Unity logs an
        /// error in that case when RequireReceiver is given.
        /// </summary>
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>())
                Lifecycle.CallMessage(mb, methodName, value);
        }

        /// <summary>
        /// options is ignored: each level is sent DontRequireReceiver, so nothing is logged when no
        /// receiver is found. Unity reports that case under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                t.m_gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (var go in EngineLoop.World.GameObjects())
                {
                    if (go.m_transform.m_parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    var t = go.m_transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in EngineLoop.World.GameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// An undefined tag returns null here. Unity throws a UnityException for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.World.GameObjects())
                if (go.m_tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in EngineLoop.World.GameObjects())
                if (go.m_tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }

        internal override void DestroyNow() { Lifecycle.DestroyGameObject(this); }
    }
}
