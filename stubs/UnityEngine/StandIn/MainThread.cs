// Part of the plain engine stand-in: hands work from other threads back to the frame loop (the engine's main thread).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine.StandIn
{
    internal sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) { MainThread.Post(() => d(state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == MainThread.s_threadId) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                MainThread.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() { return this; }
    }

    internal static class MainThread
    {
        static ConcurrentQueue<Action> s_queue = new ConcurrentQueue<Action>();
        internal static int s_threadId = Thread.CurrentThread.ManagedThreadId;
        internal static readonly MainThreadContext Context = new MainThreadContext();

        internal static void Post(Action a) { s_queue.Enqueue(a); }

        internal static void Pump()
        {
            int n = s_queue.Count;
            while (n-- > 0 && s_queue.TryDequeue(out var a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void Clear() { s_queue = new ConcurrentQueue<Action>(); }
    }
}
