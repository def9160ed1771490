// Part of the plain engine stand-in: coroutine handles, yield instructions and asynchronous operations.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        // what the coroutine waits for
        internal int m_waitKind; // 0 update phase, 1 fixed step, 2 end of frame
        internal int m_resumeFrame;
        internal double m_resumeTime = double.NegativeInfinity;
        internal Func<bool> m_until;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Counts unscaled frame time in the stand-in, so it runs the same under the fixed-step and real-time drivers.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.unscaledTime + waitTime;
                bool wait = Time.unscaledTime < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        internal float m_progress;
        Action<AsyncOperation> m_completed;

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_isDone ? 1f : m_progress; } }
        public int priority { get; set; }
        /// <summary>
        /// The stub's allowSceneActivation is a plain flag and does not hold back completion. In
        /// Unity, setting it to false stops progress at 0.9 and keeps isDone false until it is set
        /// back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }

        internal void Complete()
        {
            if (m_isDone) return;
            m_isDone = true;
            m_progress = 1f;
            var c = m_completed;
            m_completed = null;
            if (c != null)
            {
                try { c(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
