using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Delta.Core.Utility
{
    /// <summary>
    /// Lets a coroutine be awaited directly, for example "await SomeRoutine();". The awaiter runs
    /// it on the dispatcher instead of stepping it itself.
    /// </summary>
    public static class IEnumeratorExtension
    {
        /// <summary>
        /// Convert a coroutine to a awaiter.
        /// </summary>
        public static AwaitableEnumerator GetAwaiter(this IEnumerator coroutine)
        {
            return new AwaitableEnumerator(coroutine);
        }
    }

    public class AwaitableEnumerator : INotifyCompletion
    {
        /// <summary>
        /// Coroutine to run.
        /// </summary>
        private IEnumerator targetCoroutine;

        /// <summary>
        /// Complete flag.
        /// The awaiter will wait until complete flag becomes true.
        /// </summary>
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Result to be returned after waiting.
        /// </summary>
        /// <returns>IsCompleted flag.</returns>
        public bool GetResult() { return IsCompleted; }

        /// <summary>
        /// Initializer.
        /// </summary>
        public AwaitableEnumerator(IEnumerator coroutine)
        {
            targetCoroutine = coroutine;
        }

        /// <summary>
        /// Called after co-routine ends.
        /// </summary>
        public void OnCompleted(Action complete)
        {
            // The coroutine only starts when the awaiting code registers its continuation, so
            // building an awaiter without awaiting it never runs the coroutine. IsCompleted is set
            // before the continuation runs, so GetResult then returns true.
            MainThreadDispatcher.Instance.RegisterCoroutione(targetCoroutine, () =>
            {
                IsCompleted = true;
                complete?.Invoke();
            });
        }
    }
}
