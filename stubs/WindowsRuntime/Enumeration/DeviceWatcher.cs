// Stand-in for Windows.Devices.Enumeration.DeviceWatcher and DeviceWatcherStatus (Windows
// Runtime). Start reports the objects that match the filter now, then EnumerationCompleted, on a
// worker thread; later arrivals and removals are not watched.
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceWatcherStatus
    {
        Created = 0,
        Started = 1,
        EnumerationCompleted = 2,
        Stopping = 3,
        Stopped = 4,
        Aborted = 5,
    }

    public sealed class DeviceWatcher
    {
        private readonly object sync = new object();
        private readonly AqsFilter filter;
        private readonly string[] additionalProperties;
        private readonly DeviceInformationKind kind;
        private DeviceWatcherStatus status = DeviceWatcherStatus.Created;

        internal DeviceWatcher(AqsFilter filter, string[] additionalProperties, DeviceInformationKind kind)
        {
            this.filter = filter;
            this.additionalProperties = additionalProperties;
            this.kind = kind;
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;

        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;

        public DeviceWatcherStatus Status
        {
            get
            {
                lock (sync)
                {
                    return status;
                }
            }
        }

        /// <summary>
        /// Allowed when the watcher is new or stopped, as on Windows.
        /// </summary>
        public void Start()
        {
            lock (sync)
            {
                if (status != DeviceWatcherStatus.Created && status != DeviceWatcherStatus.Stopped && status != DeviceWatcherStatus.Aborted)
                {
                    throw new InvalidOperationException($"The watcher cannot start while it is {status}.");
                }

                status = DeviceWatcherStatus.Started;
            }

            Task.Run(() => Enumerate());
        }

        public void Stop()
        {
            lock (sync)
            {
                if (status != DeviceWatcherStatus.Started && status != DeviceWatcherStatus.EnumerationCompleted)
                {
                    throw new InvalidOperationException($"The watcher cannot stop while it is {status}.");
                }

                // Windows passes through Stopping and then raises a Stopped event, which this
                // class lacks; here the status becomes Stopped at once.
                status = DeviceWatcherStatus.Stopped;
            }
        }

        private void Enumerate()
        {
            try
            {
                var found = DeviceInformation.FindObjects(kind)
                    .Where(o => filter.Matches(o.Properties))
                    .Select(o => DeviceInformation.From(o, additionalProperties))
                    .ToList();
                foreach (var device in found)
                {
                    if (Status != DeviceWatcherStatus.Started)
                    {
                        return;
                    }

                    Added?.Invoke(this, device);
                }
            }
            finally
            {
                bool completed;
                lock (sync)
                {
                    completed = status == DeviceWatcherStatus.Started;
                    if (completed)
                    {
                        status = DeviceWatcherStatus.EnumerationCompleted;
                    }
                }

                // Whatever the enumeration met, the first pass ends, so no start waits forever.
                if (completed)
                {
                    EnumerationCompleted?.Invoke(this, null);
                }
            }
        }
    }
}
