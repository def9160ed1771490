using System;
using System.Threading;
using System.Threading.Tasks;

namespace Delta.Network.Master
{
    /// <summary>
    /// 別スレッドで処理して、結果を呼び出し元のスレッド(メインスレッド)に返す
    /// Work runs on the thread pool; the callback is posted back to the synchronization context
    /// of the thread that started the task, or run at once when there is none.
    /// </summary>
    public abstract class FileTask
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        protected void Run<T>(Func<T> work, Action<T> onFinished)
        {
            Task.Run(work).ContinueWith(task =>
            {
                T result = task.IsFaulted ? default(T) : task.Result;
                if (task.IsFaulted)
                {
                    UnityEngine.Debug.LogException(task.Exception.InnerException);
                }
                if (context != null)
                {
                    context.Post(_ => onFinished(result), null);
                }
                else
                {
                    onFinished(result);
                }
            });
        }
    }
}
