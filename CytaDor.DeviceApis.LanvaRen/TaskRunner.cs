/*
 * Starts an async delegate on a caller-given TaskScheduler and awaits it, with and without a
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
    internal static class TaskRunner
    {
        public static async Task Run(Func<Task> theTask, TaskScheduler scheduler)
        {
            // StartNew returns a Task<Task>; Unwrap makes the await cover the delegate's whole
            // async work, not only its synchronous start.
            await Task.Factory.StartNew(
                            theTask,
                            CancellationToken.None,
                            TaskCreationOptions.DenyChildAttach,
                            scheduler).Unwrap();
        }

        public static async Task<T> Run<T>(Func<Task<T>> theTask, TaskScheduler scheduler)
        {
            // Same path as above, returning the inner task's result.
            return await Task.Factory.StartNew(
                            theTask,
                            CancellationToken.None,
                            TaskCreationOptions.DenyChildAttach,
                            scheduler).Unwrap();
        }
    }
}
