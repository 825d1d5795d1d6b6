/*
 * Runs queued actions in the order they were added, on the long-running background task that Start
 * launches. Stop sets the exit flag, cancels the blocking wait and throws away whatever is still
 * queued.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Class for a worker queue
/// </summary>
namespace LyncIntegration.Integration
{
    public interface IWorkQueue
    {
        void Start();

        void Stop();

        void AddWork(Action action);
    }

    public class WorkQueue : IWorkQueue
    {
        BlockingCollection<Action> actionQueue;
        CancellationTokenSource cancellationTokenSource;
        private bool exit;

        public WorkQueue()
        {
            actionQueue = new BlockingCollection<Action>();
            cancellationTokenSource = new CancellationTokenSource();
        }

        public void AddWork(Action action)
        {
            actionQueue.Add(action);
        }

        public void Start()
        {
            Task.Factory.StartNew(() =>
            {
                while (!exit)
                {
                    try
                    {
                        // Take blocks until an action arrives or the token is cancelled;
                        // cancelling throws, and because exit is then true the loop ends.
                        var action = actionQueue.Take(cancellationTokenSource.Token);
                        // An exception from the action is caught below, and while exit is false
                        // the loop goes on to the next action.
                        action?.Invoke();
                    }
                    catch (Exception)
                    {
                        // Allow cancel to exit this
                        if (!exit)
                            continue;
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        public void Stop()
        {
            exit = true;
            cancellationTokenSource.Cancel();

            // Flush work queue
            while (actionQueue.Count != 0)
                actionQueue.TryTake(out _);
        }
    }
}
