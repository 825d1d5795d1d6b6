/*
 * Runs added work one item at a time on a long-running consumer, awaiting each item before it
 * takes the next, so items finish in the order they were added. Stop sets the exit flag, cancels
 * the blocked take and empties what is still queued. The cancellation source is never renewed and
 * exit stays true, so a later Start runs a loop that ends at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.MxUvc
{
    [ExcludeFromCodeCoverage]
    public class ProgressWorkQueue : IProgressWorkQueue
    {
        private readonly ILogger logger;
        private readonly string name;
        private readonly bool extendedLogging;

        private readonly BlockingCollection<Func<Task>> actionQueue = new BlockingCollection<Func<Task>>();
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        private bool exit = false;

        public ProgressWorkQueue(ILogger logger, string name, bool extendedLogging = true)
        {
            this.logger = logger;
            this.name = name;
            this.extendedLogging = extendedLogging;
        }

        public void AddWork(Action action)
        {
            // The action runs on the thread pool, and the consumer awaits its task like any other
            // work.
            AddWork(() => Task.Run(action));
        }

        public void AddWork(Func<Task> work)
        {
            ExtendedLog(name + ": Adding work to WorkQueue");
            // Work added before Start is buffered and run once the consumer begins.
            actionQueue.Add(work);
        }

        public void Start()
        {
            logger.LogDebug(name + ": Starting WorkQueue");
            // Each call starts another consumer loop, and two loops would run items at the same
            // time.
            Task.Factory.StartNew(ListenForWork, TaskCreationOptions.LongRunning);
        }

        private async Task ListenForWork()
        {
            while (!exit)
            {
                try
                {
                    // Blocks until work arrives or Stop cancels the token, which throws and is
                    // handled below.
                    var work = actionQueue.Take(cancellationTokenSource.Token);
                    if (work != null)
                    {
                        ExtendedLog(name + ": got work");
                        // Awaited, so the next item is not taken until this one completes or
                        // throws.
                        await work();
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation from Stop ends the loop; any other exception is logged and the
                    // loop goes on with the work that is still queued.
                    if (exit)
                    {
                        logger.LogDebug(name + ": action cancelled - plugin disposed");
                        break;  
                    }
                    else
                    {
                        logger.LogError(ex, name + ": Got an exception");
                    }
                }
            }
        }

        public void Stop()
        {
            logger.LogDebug(name + ": Stopping WorkQueue");
            exit = true;
            cancellationTokenSource.Cancel();
            // Removes the items left behind so they never run.
            while (actionQueue.Count != 0)
            {
                actionQueue.TryTake(out _);
            }
        }

        private void ExtendedLog(string message)
        {
            if (extendedLogging)
            {
                logger.LogDebug(message);
            }
        }
    }
}
