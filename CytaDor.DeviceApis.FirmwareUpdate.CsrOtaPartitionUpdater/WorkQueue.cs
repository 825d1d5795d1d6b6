/*
 * Runs queued actions one at a time, in the order they were added, on a single long-running
 * background task. AddWork puts actions into a blocking collection, and Start launches a loop that
 * waits on Take until an action arrives or the token is cancelled. Stop sets the exit flag and
 * cancels the token so a waiting Take throws and the loop ends. It then discards actions still
 * queued. Exceptions from actions are logged and the loop continues.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    /// <summary>
    /// WorkQueue
    /// </summary>
    public class WorkQueue : IWorkQueue
    {
        /// <summary>
        /// ActionQueue
        /// </summary>
        private readonly BlockingCollection<Action> actionQueue;
        /// <summary>
        /// Cancellation Token Source
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// exit
        /// </summary>
        private bool exit;

        /// <summary>
        /// WorkQueue
        /// </summary>
        /// <param name="logger"></param>
        public WorkQueue(ILogger logger)
        {
            // With no argument, BlockingCollection is backed by a ConcurrentQueue, so actions come
            // out first-in, first-out.
            actionQueue = new BlockingCollection<Action>();
            cancellationTokenSource = new CancellationTokenSource();
            this.logger = logger;
        }

        /// <summary>
        /// AddWork
        /// </summary>
        /// <param name="action"></param>
        public void AddWork(Action action)
        {
            this.actionQueue.Add(action);
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            this.logger.LogDebug("WorkQueue: Starting WorkQueue");
            // LongRunning asks for a dedicated thread, because the loop blocks for the whole life
            // of the queue.
            Task.Factory.StartNew(() =>
            {
                while (!this.exit)
                {
                    try
                    {
                        // After Stop cancels the token, this throws OperationCanceledException,
                        // and the catch below treats it as the exit path.
                        var takenAction = this.actionQueue.Take(this.cancellationTokenSource.Token);
                        // A null action is skipped rather than invoked.
                        takenAction?.Invoke();
                    }
                    catch (Exception ex)
                    {
                        // Cancellation from Stop also lands here, and the flag tells it apart from
                        // a failing action.
                        if (this.exit)
                        {
                            this.logger.LogDebug("WorkQueue: Exit");
                        }
                        else
                        {
                            // An exception from an action while running is logged and the loop
                            // goes on with the next action.
                            this.logger.LogError(ex, "WorkQueue: action failed");
                        }
                    }
                }
            }, TaskCreationOptions.LongRunning).ContinueWith(t => 
            {
                this.logger.LogDebug("WorkQueue: Got an exception");
            }, TaskContinuationOptions.OnlyOnFaulted);           
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            this.logger.LogDebug("WorkQueue: Stopping WorkQueue");
            this.exit = true;
            this.cancellationTokenSource.Cancel();

            // Pending actions are removed without being run.
            while (this.actionQueue.Count != 0)
            {
                actionQueue.TryTake(out _);
            }
        }        
    }
}
