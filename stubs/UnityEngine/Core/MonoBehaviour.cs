// Part of the plain engine stand-in: MonoBehaviour (script component with coroutines and Invoke).
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_enabledState;
        internal bool m_started;
        internal int m_seq;

        /// <summary>
        /// Setting useGUILayout or runInEditMode in this stub only stores the flag; in Unity,
        /// useGUILayout set to false skips the GUI layout pass for OnGUI, and runInEditMode makes
        /// the script run in edit mode in the editor.
        /// </summary>
        public bool useGUILayout { get; set; } = true;
        public bool runInEditMode { get; set; }

        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (m_gameObject != null ? m_gameObject.name : name) + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Lifecycle.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Lifecycle.FindMethod(GetType(), methodName, -1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            if (routine == null) return null;
            if (!m_gameObject.activeInHierarchy) return StartCoroutine(routine);
            return Scheduler.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { if (routine != null) Scheduler.Stop(this, c => c.m_root == routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Scheduler.Stop(this, c => c == routine); }
        public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.m_methodName == methodName); }
        public void StopAllCoroutines() { Scheduler.Stop(this, c => true); }

        // ---- Invoke ----

        public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F)");
            Scheduler.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Scheduler.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Scheduler.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Scheduler.IsInvoking(this, methodName); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
