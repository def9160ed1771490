// Part of the plain engine stand-in: runs coroutines and Invoke timers in the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Scheduler
    {
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        internal static bool s_inEndOfFrame;
        internal static int s_fixedStep;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
            public int frame;
            public bool cancelled;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var co in s_coroutines.ToArray())
                if (co.m_owner == (object)owner && !co.m_done && match(co)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.m_done = true;
            co.m_stack.Clear();
            s_coroutines.Remove(co);
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_owner.m_destroyed) { Finish(co); return; }
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    Finish(co);
                    return;
                }
                if (co.m_done) return;
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                co.m_until = null;
                co.m_resumeTime = double.NegativeInfinity;
                co.m_waitKind = 0;
                co.m_resumeFrame = Time.frameCount + 1;
                switch (y)
                {
                    case null:
                        return;
                    case WaitForSeconds w:
                        co.m_resumeTime = Time.timeAsDouble + w.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        co.m_waitKind = 1;
                        co.m_resumeFrame = s_fixedStep + 1;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_waitKind = 2;
                        co.m_resumeFrame = s_inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case Coroutine other:
                        co.m_until = () => other.m_done;
                        if (other.m_done) co.m_resumeFrame = Time.frameCount;
                        return;
                    case AsyncOperation op:
                        co.m_until = () => op.isDone;
                        return;
                    case IEnumerator nested:
                        co.m_stack.Push(nested);
                        continue;
                    default:
                        return;
                }
            }
        }

        static void Resume(int kind)
        {
            foreach (var co in s_coroutines.ToArray())
            {
                if (co.m_done || co.m_waitKind != kind) continue;
                if (co.m_owner.m_destroyed) { Finish(co); continue; }
                int now = kind == 1 ? s_fixedStep : Time.frameCount;
                if (now < co.m_resumeFrame) continue;
                if (Time.timeAsDouble < co.m_resumeTime) continue;
                if (co.m_until != null)
                {
                    bool ok;
                    try { ok = co.m_until(); }
                    catch (Exception e) { Debug.LogException(e); Finish(co); continue; }
                    if (!ok) continue;
                }
                Step(co);
            }
        }

        internal static void ResumeUpdate() { Resume(0); }
        internal static void ResumeFixed() { Resume(1); }

        internal static void ResumeEndOfFrame()
        {
            s_inEndOfFrame = true;
            try { Resume(2); }
            finally { s_inEndOfFrame = false; }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.timeAsDouble + Math.Max(0f, time), repeat = repeat, frame = Time.frameCount });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var e in s_invokes)
                if (e.owner == (object)owner && (method == null || e.method == method)) e.cancelled = true;
            s_invokes.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (var e in s_invokes)
                if (!e.cancelled && e.owner == (object)owner && (method == null || e.method == method)) return true;
            return false;
        }

        internal static void RunInvokes()
        {
            foreach (var e in s_invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.m_destroyed) { e.cancelled = true; continue; }
                if (Time.timeAsDouble < e.due || Time.frameCount <= e.frame) continue;
                if (e.repeat > 0f) e.due += e.repeat; else e.cancelled = true;
                var m = Lifecycle.FindMethod(e.owner.GetType(), e.method, 0);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called."); e.cancelled = true; continue; }
                try { m.Invoke(e.owner, null); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, e.owner); }
            }
            s_invokes.RemoveAll(x => x.cancelled);
        }

        internal static void Clear()
        {
            s_coroutines.Clear();
            s_invokes.Clear();
            s_fixedStep = 0;
            s_inEndOfFrame = false;
        }
    }
}
