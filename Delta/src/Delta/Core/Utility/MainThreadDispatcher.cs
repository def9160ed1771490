/*
 * A singleton MonoBehaviour, kept across scene loads, that runs a given IEnumerator as a coroutine
 * and calls a callback when it ends; AwaitableEnumerator.OnCompleted goes through
 * RegisterCoroutione.
 */
using System.Collections;
using UnityEngine;

namespace Delta.Core.Utility
{
    public class MainThreadDispatcher : SingletonMonoBehaviour<MainThreadDispatcher>
    {
        void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// MainThreadで別のコルーチンを実行します。
        /// </summary>
        public void RegisterCoroutione(IEnumerator coroutine, System.Action complete)
        {
            StartCoroutine(WorkCoroutine(coroutine, complete));
        }
        IEnumerator WorkCoroutine(IEnumerator target, System.Action complete)
        {
            // Yielding the enumerator makes Unity run it as a nested coroutine and resume here
            // only after it finishes.
            yield return target;
            complete?.Invoke();
        }
    }
}
