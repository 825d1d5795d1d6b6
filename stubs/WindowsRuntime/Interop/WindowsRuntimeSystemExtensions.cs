// Stand-in for System.WindowsRuntimeSystemExtensions (System.Runtime.WindowsRuntime.dll): the
// AsTask and GetAwaiter helpers that let C# await Windows Runtime operations.
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source) =>
            source.AsTask(CancellationToken.None);

        /// <summary>
        /// The token cancels the operation; the task then ends as canceled.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            var result = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = cancellationToken.CanBeCanceled
                ? cancellationToken.Register(source.Cancel)
                : default;
            source.Completed = (operation, status) =>
            {
                registration.Dispose();
                switch (status)
                {
                    case AsyncStatus.Completed:
                        result.TrySetResult(operation.GetResults());
                        break;
                    case AsyncStatus.Error:
                        result.TrySetException(operation.ErrorCode);
                        break;
                    default:
                        result.TrySetCanceled(cancellationToken);
                        break;
                }
            };
            return result.Task;
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) =>
            source.AsTask().GetAwaiter();
    }
}
