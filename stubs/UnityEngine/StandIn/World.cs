// Part of the plain engine stand-in: the registry of live objects (what the engine's scene keeps).
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal sealed class World
    {
        readonly List<GameObject> m_gameObjects = new List<GameObject>();
        readonly List<Component> m_components = new List<Component>();
        internal readonly List<MonoBehaviour> m_behaviours = new List<MonoBehaviour>();
        readonly List<Object> m_others = new List<Object>();
        int m_seq;

        internal void Add(GameObject go) { m_gameObjects.Add(go); }
        internal void Remove(GameObject go) { m_gameObjects.Remove(go); }
        internal void AddOther(Object o) { m_others.Add(o); }
        internal void RemoveOther(Object o) { m_others.Remove(o); }

        internal void AddComponent(Component c)
        {
            m_components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb == null) return;
            mb.m_seq = ++m_seq;
            int order = Lifecycle.ExecutionOrder(mb.GetType());
            int i = m_behaviours.Count;
            while (i > 0 && Lifecycle.ExecutionOrder(m_behaviours[i - 1].GetType()) > order) i--;
            m_behaviours.Insert(i, mb);
        }

        internal void RemoveComponent(Component c)
        {
            m_components.Remove(c);
            if (c is MonoBehaviour mb) m_behaviours.Remove(mb);
        }

        internal GameObject[] GameObjects() { return m_gameObjects.ToArray(); }
        internal MonoBehaviour[] Behaviours() { return m_behaviours.ToArray(); }

        internal IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
            {
                foreach (var go in GameObjects())
                    if (!go.m_destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
                yield break;
            }
            foreach (var c in m_components.ToArray())
                if (!c.m_destroyed && type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy)) yield return c;
            foreach (var o in m_others.ToArray())
                if (!o.m_destroyed && type.IsInstanceOfType(o)) yield return o;
        }

        internal void Clear()
        {
            foreach (var go in m_gameObjects) go.m_destroyed = true;
            foreach (var c in m_components) c.m_destroyed = true;
            foreach (var o in m_others) o.m_destroyed = true;
            m_gameObjects.Clear();
            m_components.Clear();
            m_behaviours.Clear();
            m_others.Clear();
        }
    }
}
