using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Runs an action on another thread and waits for it at most a given time.
    /// </summary>
    internal static class TimeLimitedExecutor
    {
        /// <summary>
        /// Returns true when the action finished within the timeout and false when the time ran
        /// out; the action then keeps running in the background. An exception from the action is
        /// rethrown as it was thrown.
        /// </summary>
        public static bool Execute(TimeSpan timeout, Action action)
        {
            var task = Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);

            bool completed;
            try
            {
                completed = task.Wait(timeout);
            }
            catch (AggregateException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            return completed;
        }
    }
}
