using System;
using System.Threading;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    /// <summary>
    /// Class holding logic for ota command queue processing.
    /// </summary>
    public class OtaWorkQueue : IOtaWorkQueue
    {
        private readonly BlockingCollection<Action> actionQueue;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly ILogger logger;
        private bool exit = false;

        /// <summary>
        /// Constructor for OtaWorkQueue class.
        /// </summary>
        /// <param name="logger"></param>
        public OtaWorkQueue(ILogger logger)
        {
            this.actionQueue = new BlockingCollection<Action>();
            this.cancellationTokenSource = new CancellationTokenSource();
            this.logger = logger;
        }

        /// <summary>
        /// Adding work to the queue.
        /// </summary>
        /// <param name="action">Action to add to queue.</param>
        public void AddWork(Action action)
        {
            this.logger.LogDebug("OtaWorkQueue: GnpEventQueue - Adding work to WorkQueue");

            this.actionQueue.Add(action);
        }

        /// <summary>
        /// Start queue processing.
        /// </summary>
        public void Start()
        {
            this.logger.LogDebug($"OtaWorkQueue: GnpEventQueue - Starting WorkQueue");

            // LongRunning asks for a dedicated thread, since the loop spends most of its time
            // blocked in Take.
            Task.Factory.StartNew(() =>
            {
                while (!this.exit)
                {
                    try
                    {
                        // This blocks until an action arrives or Stop cancels the token, which
                        // throws OperationCanceledException.
                        Action action = this.actionQueue.Take(this.cancellationTokenSource.Token);
                        // Null actions can be queued; they are taken and skipped.
                        if (action != null)
                        {
                            this.logger.LogDebug("OtaWorkQueue: GnpEventQueue - got work");
                            action();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Before Stop, any exception, including one thrown by an action, is
                        // logged and the worker goes on with the next queued action.
                        if (this.exit)
                        {
                            this.logger.LogDebug("OtaWorkQueue: GnpEventQueue - action cancelled - firmware updater disposed");
                            break;
                        }
                        else
                        {
                            this.logger.LogError(ex, "OtaWorkQueue: GnpEventQueue - action failed");
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning).ContinueWith(t => this.logger.LogDebug($"OtaWorkQueue: GnpEventQueue - Got an exception"), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Stop queue processing.
        /// </summary>
        public void Stop()
        {
            this.logger.LogDebug($"OtaWorkQueue: GnpEventQueue - Stopping WorkQueue");
            // Exit is set before cancelling so the worker's catch sees it and stops quietly
            // instead of rethrowing. Neither is ever reset, so a later Start runs nothing.
            this.exit = true;
            this.cancellationTokenSource.Cancel();

            // Drops actions that were queued but not yet taken, so none run after Stop. An action
            // already running is not waited for.
            while (this.actionQueue.TryTake(out _))
            {
            }
        }
    }
}
