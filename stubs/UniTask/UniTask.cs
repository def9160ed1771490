// Stand-in for UniTask under its old namespace UniRx.Async: an awaitable over a Task whose continuation runs on the caller's
// synchronization context (the engine's frame loop), UniTask.Yield and UniTask.Delay, and
// UniTaskVoid for fire-and-forget async methods.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    internal sealed class AsyncMethodBuilderAttribute : Attribute
    {
        public AsyncMethodBuilderAttribute(Type builderType)
        {
            BuilderType = builderType;
        }

        public Type BuilderType { get; }
    }
}

namespace UniTaskStandIn
{
    internal static class Scheduling
    {
        /// <summary>Runs the continuation on the captured context (the next turn of the frame loop) or the pool.</summary>
        public static void Post(SynchronizationContext context, Action continuation)
        {
            if (context != null) {
                context.Post(state => ((Action)state)(), continuation);
            }
            else {
                ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);
            }
        }
    }

    /// <summary>The awaiter shared by both namespaces' UniTask: waits for a Task, resumes on the captured context.</summary>
    public struct TaskAwaiter : ICriticalNotifyCompletion
    {
        private readonly Task task;

        public TaskAwaiter(Task task)
        {
            this.task = task;
        }

        public bool IsCompleted { get { return task == null || task.IsCompleted; } }

        public void GetResult()
        {
            if (task != null) {
                task.GetAwaiter().GetResult();
            }
        }

        public void OnCompleted(Action continuation)
        {
            UnsafeOnCompleted(continuation);
        }

        public void UnsafeOnCompleted(Action continuation)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (task == null) {
                Scheduling.Post(context, continuation);
                return;
            }
            task.ContinueWith(_ => Scheduling.Post(context, continuation), TaskContinuationOptions.ExecuteSynchronously);
        }
    }

    /// <summary>Awaiting it gives up the rest of this turn: the code after it runs on the next one.</summary>
    public struct YieldAwaiter : ICriticalNotifyCompletion
    {
        public bool IsCompleted { get { return false; } }

        public void GetResult()
        {
        }

        public void OnCompleted(Action continuation)
        {
            UnsafeOnCompleted(continuation);
        }

        public void UnsafeOnCompleted(Action continuation)
        {
            Scheduling.Post(SynchronizationContext.Current, continuation);
        }
    }

    /// <summary>Builder of async UniTaskVoid methods: runs them like async void, logging an exception that escapes.</summary>
    public struct VoidMethodBuilder
    {
        public static VoidMethodBuilder Create()
        {
            return default(VoidMethodBuilder);
        }

        // The method's result: a UniTaskVoid carries nothing.
        public UniRx.Async.UniTaskVoid Task { get { return default(UniRx.Async.UniTaskVoid); } }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            stateMachine.MoveNext();
        }

        public void SetStateMachine(IAsyncStateMachine stateMachine)
        {
        }

        public void SetException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }

        public void SetResult()
        {
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.OnCompleted(MoveNextOf(stateMachine));
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            awaiter.UnsafeOnCompleted(MoveNextOf(stateMachine));
        }

        private static Action MoveNextOf<TStateMachine>(TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine
        {
            // The machine is boxed once, so each resumption continues the same state.
            IAsyncStateMachine boxed = stateMachine;
            return boxed.MoveNext;
        }
    }
}

namespace UniRx.Async
{
    public enum PlayerLoopTiming
    {
        Initialization = 0, EarlyUpdate = 1, FixedUpdate = 2, PreUpdate = 3, Update = 4, PreLateUpdate = 5, PostLateUpdate = 6,
    }

    public struct UniTask
    {
        private readonly Task task;

        public UniTask(Task task)
        {
            this.task = task;
        }

        public UniTaskStandIn.TaskAwaiter GetAwaiter()
        {
            return new UniTaskStandIn.TaskAwaiter(task);
        }

        public static YieldAwaitable Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
        {
            return default(YieldAwaitable);
        }

        /// <summary>ignoreTimeScale is not told apart: the stand-in waits in real time.</summary>
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
        {
            return new UniTask(Task.Delay(millisecondsDelay, cancellationToken));
        }
    }

    public struct YieldAwaitable
    {
        public UniTaskStandIn.YieldAwaiter GetAwaiter()
        {
            return default(UniTaskStandIn.YieldAwaiter);
        }
    }

    [AsyncMethodBuilder(typeof(UniTaskStandIn.VoidMethodBuilder))]
    public struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }
}
