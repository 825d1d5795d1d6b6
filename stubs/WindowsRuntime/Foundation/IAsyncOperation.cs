// Stand-in for Windows.Foundation.IAsyncOperation<TResult>, AsyncStatus and
// AsyncOperationCompletedHandler<TResult> (Windows Runtime), backed by a Task.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3,
    }

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncOperation<TResult>
    {
        /// <summary>
        /// Set once; a handler set after the operation ended is called at once.
        /// </summary>
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }

        AsyncStatus Status { get; }

        Exception ErrorCode { get; }

        TResult GetResults();

        void Cancel();
    }

    /// <summary>
    /// An operation that runs as a task; Cancel cancels the token the task was started with.
    /// </summary>
    internal sealed class AsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly Task<TResult> task;
        private AsyncOperationCompletedHandler<TResult> completed;

        private AsyncOperation(Func<CancellationToken, Task<TResult>> run)
        {
            task = Task.Run(() => run(cancellation.Token));
        }

        public static IAsyncOperation<TResult> Run(Func<CancellationToken, Task<TResult>> run) => new AsyncOperation<TResult>(run);

        public static IAsyncOperation<TResult> Run(Func<TResult> run) => new AsyncOperation<TResult>(_ => Task.FromResult(run()));

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get => completed;
            set
            {
                if (Interlocked.CompareExchange(ref completed, value, null) != null)
                {
                    throw new InvalidOperationException("The Completed handler can be set only once.");
                }

                task.ContinueWith(_ => value(this, Status), TaskScheduler.Default);
            }
        }

        public AsyncStatus Status =>
            task.IsCanceled ? AsyncStatus.Canceled
            : task.IsFaulted ? AsyncStatus.Error
            : task.IsCompleted ? AsyncStatus.Completed
            : AsyncStatus.Started;

        public Exception ErrorCode => task.Exception?.InnerException;

        public TResult GetResults()
        {
            if (Status != AsyncStatus.Completed)
            {
                throw new InvalidOperationException($"The operation has not completed: {Status}.");
            }

            return task.Result;
        }

        /// <summary>
        /// Cancel only signals the token. Work started through the Func&lt;TResult&gt; overload of
        /// Run never reads the token, so it runs on and its status still ends Completed or Error.
        /// </summary>
        public void Cancel() => cancellation.Cancel();
    }
}
