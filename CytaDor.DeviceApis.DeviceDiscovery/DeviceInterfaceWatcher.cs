using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// Watches by enumerating the present devices of the configured interface classes at a fixed
    /// interval and comparing each result with the one before. Devices present when the watcher is
    /// created or reconfigured are not reported; events are raised on a thread pool thread.
    /// </summary>
    internal sealed class DeviceInterfaceWatcher : IDeviceInterfaceWatcher
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

        private readonly IDeviceInstanceSearcher instanceSearcher;
        private readonly object sync = new object();
        private readonly Timer timer;
        private DeviceInterfaceWatcherConfiguration configuration;
        private Dictionary<DeviceInstanceId, DeviceInstance> presentDevices;
        private bool disposed;

        public DeviceInterfaceWatcher(IDeviceInstanceSearcher instanceSearcher,
                                      DeviceInterfaceWatcherConfiguration configuration)
        {
            this.instanceSearcher = instanceSearcher;
            this.configuration = configuration ?? new DeviceInterfaceWatcherConfiguration();
            // A failed initial scan gives an empty baseline, so the first round then reports every
            // present device as added.
            presentDevices = EnumerateOrEmpty(this.configuration);
            // One-shot timer with an infinite period that Poll re-arms at its end, so rounds never
            // overlap even when one takes longer than 500 ms.
            timer = new Timer(_ => Poll(), null, PollInterval, Timeout.InfiniteTimeSpan);
        }

        public event EventHandler<DeviceEventArgs> DeviceAdded;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        public void ListenFor(DeviceInterfaceWatcherConfiguration configuration)
        {
            // Enumerated outside the lock so a slow scan does not block Poll; a failed scan leaves
            // an empty baseline, and every present device is then reported as added.
            Dictionary<DeviceInstanceId, DeviceInstance> devices = EnumerateOrEmpty(configuration);
            lock (sync)
            {
                this.configuration = configuration;
                presentDevices = devices;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                // Disposing under the lock means a Poll already past its disposed check cannot
                // re-arm a disposed timer.
                timer.Dispose();
            }
        }

        private void Poll()
        {
            var added = new List<DeviceInstance>();
            var removed = new List<DeviceInstance>();

            lock (sync)
            {
                if (disposed)
                {
                    return;
                }

                Dictionary<DeviceInstanceId, DeviceInstance> current;
                try
                {
                    current = Enumerate(configuration);
                }
                catch (Exception)
                {
                    // A device that goes away during enumeration fails the round; the next round
                    // sees the settled state.
                    timer.Change(PollInterval, Timeout.InfiniteTimeSpan);
                    // presentDevices keeps its previous value, so nothing is reported for a failed
                    // round.
                    return;
                }

                // Devices are compared by instance id only, so a device that changes but keeps its
                // id is not reported.
                added.AddRange(current.Where(pair => !presentDevices.ContainsKey(pair.Key)).Select(pair => pair.Value));
                removed.AddRange(presentDevices.Where(pair => !current.ContainsKey(pair.Key)).Select(pair => pair.Value));
                presentDevices = current;
            }

            // Events are raised outside the lock, so a handler may call ListenFor or Dispose
            // without deadlocking; removals come before additions.
            foreach (DeviceInstance device in removed)
            {
                Raise(DeviceRemoved, device);
            }

            foreach (DeviceInstance device in added)
            {
                Raise(DeviceAdded, device);
            }

            // Re-armed only after every handler returns, so the next round starts 500 ms after the
            // slowest handler finishes.
            lock (sync)
            {
                if (!disposed)
                {
                    timer.Change(PollInterval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        private void Raise(EventHandler<DeviceEventArgs> handler, DeviceInstance device)
        {
            try
            {
                handler?.Invoke(this, new DeviceEventArgs(device));
            }
            catch (Exception)
            {
                // A failing subscriber must not end the watcher's thread pool thread.
            }
        }

        private Dictionary<DeviceInstanceId, DeviceInstance> EnumerateOrEmpty(DeviceInterfaceWatcherConfiguration config)
        {
            try
            {
                return Enumerate(config);
            }
            catch (Exception)
            {
                return new Dictionary<DeviceInstanceId, DeviceInstance>();
            }
        }

        private Dictionary<DeviceInstanceId, DeviceInstance> Enumerate(DeviceInterfaceWatcherConfiguration config)
        {
            var devices = new Dictionary<DeviceInstanceId, DeviceInstance>();
            // Each set is disposed as soon as it has been read, and since OpenInfoSets is lazy
            // only one set is open at a time.
            foreach (DeviceInfoSet infoSet in OpenInfoSets(config))
            {
                using (infoSet)
                {
                    foreach (DeviceInstance instance in infoSet.GetInstancesInSet())
                    {
                        // Keyed by instance id, so a device found under several interface classes
                        // appears once and the last read wins.
                        devices[instance.InstanceId] = instance;
                    }
                }
            }

            return devices;
        }

        private IEnumerable<DeviceInfoSet> OpenInfoSets(DeviceInterfaceWatcherConfiguration config)
        {
            // With no interface classes configured, every present device of every setup class is
            // watched.
            if (config.InterfaceClasses.Count == 0)
            {
                IntPtr handle = Discovery.SetupDiGetClassDevs(0, null, IntPtr.Zero,
                                                              Discovery.DiGetClassFlags.DIGCF_ALLCLASSES |
                                                              Discovery.DiGetClassFlags.DIGCF_PRESENT);
                // A failed open yields an empty set, so that round reports every previously
                // present device as removed.
                yield return handle.ToInt64() == -1 ? DeviceInfoSet.Empty() : new DeviceInfoSet(handle);
                yield break;
            }

            foreach (DeviceInterfaceClass interfaceClass in config.InterfaceClasses)
            {
                yield return instanceSearcher.FindAll(interfaceClass);
            }
        }
    }
}
