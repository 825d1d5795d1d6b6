using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Custom <see cref="TaskScheduler"/> that schedules tasks on a single dedicated thread.
    /// </summary>
    /// <seealso cref="System.Threading.Tasks.TaskScheduler" />
    public sealed class SingleThreadTaskScheduler : TaskScheduler, IDisposable
    {
        private BlockingCollection<Task> tasks;
        private readonly Thread thread;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleThreadTaskScheduler"/> class.
        /// </summary>
        public SingleThreadTaskScheduler()
        {
            // The collection is unbounded, so Add never blocks the caller.
            this.tasks = new BlockingCollection<Task>();
            this.thread = this.CreateWorkerThread();
            this.thread.Start();
        }

        private Thread CreateWorkerThread()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (this.tasks == null)
                {
                    return;
                }

                // This blocks while the queue is empty. It ends only after CompleteAdding once the
                // queue is drained, so tasks queued before Dispose still run.
                foreach (Task task in this.tasks.GetConsumingEnumerable())
                {
                    this.TryExecuteTask(task);
                }
            }))
            {
                // A background thread does not keep the process alive at exit.
                IsBackground = true
            };

            // The apartment state must be set before Start. On platforms without COM apartments,
            // this call throws.
            thread.SetApartmentState(ApartmentState.STA);
            return thread;
        }

        /// <summary>
        /// Queues the task.
        /// </summary>
        /// <param name="task">The task.</param>
        protected override void QueueTask(Task task)
        {
            // After Dispose, a task passed here is not queued and never runs.
            this.tasks?.Add(task);
        }

        /// <summary>
        /// Gets the scheduled tasks.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<Task> GetScheduledTasks()
        {
            // Returns a snapshot. After Dispose it returns an empty array.
            return this.tasks?.ToArray() ?? Array.Empty<Task>();
        }

        /// <summary>
        /// Determines whether the provided <see cref="Task" /> can be executed synchronously in this call, and if it can, executes it.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="taskWasPreviouslyQueued">if set to <c>true</c> [task was previously queued].</param>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Inlining is allowed only on this worker thread, so no other thread runs the task.
            if (Thread.CurrentThread == this.thread)
            {
                return this.TryExecuteTask(task);
            }

            return false;
        }

        /// <summary>
        /// When overridden in a derived class, gets the maximum concurrency level supported by this <see cref="T:System.Threading.Tasks.TaskScheduler" />.
        /// </summary>
        /// <returns>The maximum concurrency level.</returns>
        public override int MaximumConcurrencyLevel => 1;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose does nothing.
            if (this.tasks != null)
            {
                this.tasks.CompleteAdding();
                // This waits for all queued tasks to finish. Calling it from a task on the worker
                // thread would make the thread wait on itself.
                this.thread.Join();
                this.tasks.Dispose();
                this.tasks = null;
            }
        }
    }
}
