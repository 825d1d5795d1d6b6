/*
 * Runs queued actions one at a time, in the order they were added, on a single long-running
 * background task, so callers on other threads can hand off work without blocking. AddWork feeds a
 * blocking collection, Start launches the consumer loop, and Stop sets the exit flag, cancels the
 * blocking take and empties whatever is left. Actions added before Start wait in the queue until
 * the loop runs.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.CsrUsbOta
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Concurrent;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Queue class to be executed from UsbOtaFirmadeUpdater in a separate thread. 
    /// </summary>
    public class UsbOtaWorkQueue : IUsbOtaWorkQueue
    {
        private readonly BlockingCollection<Action> actionQueue;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly ILogger logger;
        /// <summary>
        /// Written by Stop on the caller's thread and read by the worker loop, both at the top of
        /// each pass and in the catch.
        /// </summary>
        private bool exit = false;

        public UsbOtaWorkQueue(ILogger logger)
        {
            actionQueue = new BlockingCollection<Action>();
            cancellationTokenSource = new CancellationTokenSource();
            this.logger = logger;
        }

        public void AddWork(Action action)
        {
            logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - Adding work to WorkQueue");
            actionQueue.Add(action);
        }

        public void Start()
        {
            logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - Starting WorkQueue");

            Task.Factory.StartNew(() =>
            {
                while (!exit)
                {
                    try
                    {
                        // Blocks until an action arrives or the token is cancelled; cancellation
                        // throws OperationCanceledException into the catch below.
                        Action action = actionQueue.Take(cancellationTokenSource.Token);

                        // The collection accepts null, so a null passed to AddWork is taken here
                        // and skipped.
                        if (action != null)
                        {
                            logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - got work");
                            action();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions after Stop end the loop quietly; any exception thrown by an
                        // action before Stop is logged and the worker goes on with the next
                        // action.
                        if (exit)
                        {
                            logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - action cancelled - firmware updater disposed");
                            break;
                        }
                        else
                        {
                            logger.LogError(ex, "UsbOtaWorkQueue: GnpEventQueue - action threw an exception");
                        }
                    }
                }

            },
            TaskCreationOptions.LongRunning).ContinueWith(
                t => {
                    logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - Got an exception");
                }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Release the WorkQueue at FirmwareUpdater.CleanUp
        /// </summary>
        public void Stop()
        {
            logger.LogDebug("UsbOtaWorkQueue: GnpEventQueue - Stopping WorkQueue");
            // Must be set before Cancel, so the catch sees exit as true and treats the cancelled
            // Take as shutdown rather than logging it as an error.
            exit = true;
            cancellationTokenSource.Cancel();

            // Drains pending actions so nothing queued before Stop runs later.
            while (actionQueue.TryTake(out _))
            {
            };            
        }		
	}
}
