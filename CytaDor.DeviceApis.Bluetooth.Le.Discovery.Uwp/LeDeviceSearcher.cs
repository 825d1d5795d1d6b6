using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions.Queries;
using Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    /// <summary>
    /// Looks for the Bluetooth LE endpoint in a device container, such as the one a headset's audio
    /// interface belongs to. Disposing it stops the search.
    /// </summary>
    internal sealed class LeDeviceSearcher : IDisposable
    {
        private readonly DeviceWatcher watcher;
        private readonly TaskCompletionSource<BluetoothLeDeviceId> result =
            new TaskCompletionSource<BluetoothLeDeviceId>(TaskCreationOptions.RunContinuationsAsynchronously);

        private LeDeviceSearcher(Guid containerId)
        {
            watcher = DeviceInformation.CreateWatcher(
                Aqs.WhereEquals("System.Devices.Aep.ProtocolId", AepProtocol.BluetoothLe)
                    .AndEquals("System.Devices.Aep.ContainerId", containerId).Query,
                new[] { "System.Devices.Aep.ContainerId" },
                DeviceInformationKind.AssociationEndpoint);
            watcher.Added += Watcher_Added;
            watcher.EnumerationCompleted += Watcher_EnumerationCompleted;
        }

        public static LeDeviceSearcher StartNew(Guid containerId)
        {
            var searcher = new LeDeviceSearcher(containerId);
            searcher.watcher.Start();
            return searcher;
        }

        /// <summary>
        /// The id of the first LE endpoint found in the container, or null when the enumeration
        /// ends without one.
        /// </summary>
        public Task<BluetoothLeDeviceId> WaitForLeDeviceInContainer() => result.Task;

        private void Watcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            result.TrySetResult(new BluetoothLeDeviceId(args.Id));
        }

        private void Watcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            result.TrySetResult(null);
        }

        public void Dispose()
        {
            watcher.Added -= Watcher_Added;
            watcher.EnumerationCompleted -= Watcher_EnumerationCompleted;
            if (watcher.Status == DeviceWatcherStatus.Started || watcher.Status == DeviceWatcherStatus.EnumerationCompleted)
            {
                watcher.Stop();
            }

            result.TrySetResult(null);
        }
    }
}
