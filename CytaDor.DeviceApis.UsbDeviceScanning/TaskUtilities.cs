using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    internal static class TaskUtilities
    {
        /// <summary>
        /// Wraps the given task in another task with a timeout.
        /// 
        /// If the given task completes before the timeout,
        /// the result task will complete with its results.
        /// 
        /// If the timeout elapses first, the result task will throw a <see cref="TimeoutException"/>.
        /// The given task will be left incomplete.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            var timerCancellation = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, timerCancellation.Token);
            // WhenAny never throws for a faulted task, so any fault of the wrapped task surfaces
            // from the Result read below.
            var winnerTask = await Task.WhenAny(task, timeoutTask);
            if(winnerTask == timeoutTask)
            {
                throw new TimeoutException($"No reply received after {timeout}");
            }
            // Stopping the delay timer here ends it early; when the timeout won, the timer has
            // already elapsed and nothing needs stopping.
            timerCancellation.Cancel();
            return task.Result;
        }

    }
}
