// Part of the plain engine stand-in: the MonoBehaviour messages (Awake, OnEnable, Start, ...), found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Lifecycle
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<Type, int> s_order = new Dictionary<Type, int>();
        internal static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();

        // argCount -1: any count
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_methods)
            {
                if (s_methods.TryGetValue(key, out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && (argCount < 0 || m.GetParameters().Length == argCount)) { found = m; break; }
                s_methods[key] = found;
                return found;
            }
        }

        internal static int ExecutionOrder(Type type)
        {
            lock (s_order)
            {
                if (!s_order.TryGetValue(type, out int order))
                {
                    var a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                    s_order[type] = order = a == null ? 0 : a.order;
                }
                return order;
            }
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return null;
        }

        internal static bool Has(MonoBehaviour mb, string name) { return FindMethod(mb.GetType(), name, 0) != null; }

        internal static bool CallMessage(MonoBehaviour mb, string name, object value)
        {
            var m = FindMethod(mb.GetType(), name, 1);
            object[] args = null;
            if (m != null) args = new[] { value };
            else m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            try { m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            return true;
        }

        internal static void CallWithArg(MonoBehaviour mb, string name, object value)
        {
            var m = FindMethod(mb.GetType(), name, 1);
            if (m == null) return;
            try { m.Invoke(mb, new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
        }

        internal static void Awake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Call(mb, "Awake");
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.m_destroyed) return;
            Awake(mb);
            if (mb.m_destroyed || !mb.m_enabled || mb.m_enabledState || !mb.gameObject.activeInHierarchy) return;
            mb.m_enabledState = true;
            Call(mb, "OnEnable");
            if (!mb.m_started && !s_pendingStart.Contains(mb)) s_pendingStart.Add(mb);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_enabledState) return;
            mb.m_enabledState = false;
            Call(mb, "OnDisable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (c.gameObject.activeInHierarchy) Enable(mb);
            }
            else if (c is Behaviour b && c.gameObject.activeInHierarchy) b.OnEnabledChanged(true);
        }

        static void CollectActive(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) CollectActive(child.m_gameObject, list);
        }

        // go's activeInHierarchy just became `active` (its parent chain is active)
        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            var list = new List<GameObject>();
            CollectActive(go, list);
            foreach (var g in list)
            {
                if (g.m_destroyed) continue;
                foreach (var c in g.m_components.ToArray())
                {
                    if (c.m_destroyed) continue;
                    if (c is MonoBehaviour mb)
                    {
                        if (active) { if (g.activeInHierarchy) Enable(mb); }
                        else
                        {
                            Disable(mb);
                            Scheduler.Stop(mb, co => true);
                        }
                    }
                    else if (c is Behaviour b && b.m_enabled) b.OnEnabledChanged(active);
                }
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is Transform)
            {
                if (c.gameObject != null && c.gameObject.m_destroyed) return;
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Scheduler.Stop(mb, co => true);
                Scheduler.CancelInvoke(mb, null);
                if (mb.m_awoken) Call(mb, "OnDestroy");
                s_pendingStart.Remove(mb);
            }
            else if (c is Behaviour b && b.m_enabled && c.gameObject.activeInHierarchy) b.OnEnabledChanged(false);
            c.m_destroyed = true;
            c.gameObject?.m_components.Remove(c);
            EngineLoop.World.RemoveComponent(c);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed) return;
            if (go.activeInHierarchy) HierarchyActiveChanged(go, false);
            var all = new List<GameObject>();
            CollectAll(go, all);
            foreach (var g in all)
                foreach (var c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb)
                    {
                        Scheduler.Stop(mb, co => true);
                        Scheduler.CancelInvoke(mb, null);
                        if (mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                        s_pendingStart.Remove(mb);
                    }
                }
            var t = go.transform;
            if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
            foreach (var g in all)
            {
                foreach (var c in g.m_components) { c.m_destroyed = true; EngineLoop.World.RemoveComponent(c); }
                g.m_destroyed = true;
                EngineLoop.World.Remove(g);
            }
        }

        static void CollectAll(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.m_children.ToArray()) CollectAll(child.m_gameObject, list);
        }

        internal static void RunStarts()
        {
            var pending = s_pendingStart.ToArray();
            foreach (var mb in pending)
            {
                if (mb.m_destroyed) { s_pendingStart.Remove(mb); continue; }
                if (mb.m_started || !mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                s_pendingStart.Remove(mb);
                var r = Call(mb, "Start");
                if (r is IEnumerator e && !mb.m_destroyed && mb.gameObject.activeInHierarchy) Scheduler.Start(mb, e, null);
            }
        }

        internal static void RunPhase(string name)
        {
            foreach (var mb in EngineLoop.World.Behaviours())
            {
                if (!mb.m_started || mb.m_destroyed || !mb.m_enabledState) continue;
                if (FindMethod(mb.GetType(), name, 0) == null) continue;
                Call(mb, name);
            }
        }

        internal static void SendToObject(GameObject go, string name)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_enabledState && FindMethod(mb.GetType(), name, 0) != null) Call(mb, name);
        }

        internal static void Broadcast(string name, object arg)
        {
            foreach (var mb in EngineLoop.World.Behaviours())
            {
                if (mb.m_destroyed) continue;
                if (arg == null) Call(mb, name); else CallWithArg(mb, name, arg);
            }
        }
    }
}
