/*
 * Turns devices reported by an IDeviceHub into matching devices and republishes them through its
 * own DeviceAdded and DeviceRemoved events. StartAsync subscribes to the hub, starts it, runs the
 * OnStarted hook, and awaits the creation tasks collected while isRunning was still false. Each
 * added device is classified by product id. Unknown ones are logged and dropped. Normal-mode ones
 * go to the subclass's CreateNormalModeMatchingDeviceAsync. Firmware-update-mode ones go to
 * CreateDfuModeMatchingDeviceAsync, which yields nothing unless overridden. Matches are held in a
 * concurrent dictionary keyed by device id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.ModelBase;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    /// <summary>
    /// Base for hubs that wrap an IDeviceHub and turn each known Fenlario device into a matching
    /// device keyed by its id.
    /// </summary>
    public abstract class DeviceHubMatchingDeviceHub<TDevice, TId, TMatchingDevice> : IMatchingDeviceHub where TDevice : Device<TId> where TId : IDeviceId where TMatchingDevice : MatchingDevice
    {
        /// <summary>
        /// False until StartAsync finishes; while it is false, each new creation task is collected
        /// so StartAsync can await it.
        /// </summary>
        private bool isRunning;
        private bool disposedValue;

        protected abstract Task<Option<TMatchingDevice>> CreateNormalModeMatchingDeviceAsync(TDevice device);

        private readonly ConcurrentDictionary<TId, TMatchingDevice> devices = new ConcurrentDictionary<TId, TMatchingDevice>();
        /// <summary>
        /// Holds creation tasks from hub events during startup; a concurrent bag because the event
        /// handler adds to it while StartAsync reads it.
        /// </summary>
        private readonly ConcurrentBag<Task> initialDeviceCreationTasks = new ConcurrentBag<Task>();

        protected DeviceHubMatchingDeviceHub(
            ILogger logger,
            IDeviceHub<TDevice, TId> deviceHub,
            IDeviceFactory deviceFactory)
        {
            Logger = logger;
            DeviceHub = deviceHub;

            DeviceFactory = deviceFactory;
        }

        protected ILogger Logger { get; }

        protected IDeviceHub<TDevice, TId> DeviceHub { get; }

        protected IDeviceFactory DeviceFactory { get; }

        public IReadOnlyList<MatchingDevice> GetDevices()
        {
            return devices.Values.ToArray();
        }

        public event EventHandler<MatchingDeviceEventArgs> DeviceAdded;
        public event EventHandler<MatchingDeviceEventArgs> DeviceRemoved;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public async Task StartAsync()
        {
            // Handlers are attached before the hub starts, so add events raised during its start
            // are not missed.
            DeviceHub.DeviceAdded += DeviceHub_DeviceAdded;
            DeviceHub.DeviceRemoved += DeviceHub_DeviceRemoved;

            await DeviceHub.StartAsync();
            // Subclass hook that runs after the hub has started and before the task snapshot
            // below.
            await OnStarted();
            // Only the tasks in the bag at this moment are awaited.
            await Task.WhenAll(initialDeviceCreationTasks.ToArray());

            isRunning = true;
        }

        protected virtual Task OnStarted()
        {
            return Task.CompletedTask;
        }

        private void DeviceHub_DeviceAdded(object sender, DeviceEventArgs<TDevice> e)
        {
            // Creation always runs on the thread pool, so the hub's event returns at once. After
            // start, tasks are not tracked, and their failures are only logged inside
            // OnDeviceAdded.
            var task = Task.Run(() => OnDeviceAdded(e.Device));
            if (!isRunning)
            {
                initialDeviceCreationTasks.Add(task);
            }
        }

        private void DeviceHub_DeviceRemoved(object sender, DeviceEventArgs<TDevice> e)
        {
            // Removal is synchronous; an id that never made it into the dictionary is ignored.
            OnDeviceRemoved(e.Device.Id);
        }

        private async Task OnDeviceAdded(TDevice device)
        {
            try
            {
                var maybeMatchingDevice = await CreateMatchingDeviceAsync(device);
                // A None result adds nothing and raises no event.
                maybeMatchingDevice.WhenSome(matchingDevice => OnDeviceAdded(device.Id, matchingDevice));
            }
            catch (Exception e)
            {
                // Any failure while creating a match is logged and swallowed, so one bad device
                // does not fault StartAsync's wait.
                var message = $"Failed while adding {typeof(TDevice)} {device.Name}";
                Logger.LogError(e, message);
            }
        }

        /// <summary>
        /// Protected so subclasses can add devices they find themselves. TryAdd keeps the first
        /// device for an id, and a duplicate raises no event.
        /// </summary>
        protected void OnDeviceAdded(TId id, TMatchingDevice matchingDevice)
        {
            if (devices.TryAdd(id, matchingDevice))
            {
                DeviceAdded?.Invoke(this, new MatchingDeviceEventArgs(matchingDevice));
            }
        }

        protected void OnDeviceRemoved(TId id)
        {
            if (devices.TryRemove(id, out var matchingDevice))
            {
                DeviceRemoved?.Invoke(this, new MatchingDeviceEventArgs(matchingDevice));
            }
        }

        /// <summary>
        /// Routes on the product id alone and uses the Fenlario vendor id.
        /// </summary>
        protected async Task<Option<TMatchingDevice>> CreateMatchingDeviceAsync(TDevice device)
        {
            // Only the product id is checked, so a device from another vendor is classified as if
            // it were a Fenlario device with that id.
            var deviceInfoMatch = DeviceFactory.IsKnownFenlarioDevice(device.ProductId);

            switch (deviceInfoMatch)
            {
                case DeviceInfoMatch.UnknownDevice:
                    return UnknownDevice(device);
                case DeviceInfoMatch.KnownNormalMode:
                    return await CreateNormalModeMatchingDeviceAsync(device);
                case DeviceInfoMatch.KnownFirmwareUpdateMode:
                    return await CreateDfuModeMatchingDeviceAsync(device);
                default:
                    // Any enum value outside the three known cases throws; the helper's Option
                    // return type lets the throw sit in a return statement.
                    return ThrowArgumentOutOfRangeException(deviceInfoMatch);
            }
        }

        private static Option<TMatchingDevice> ThrowArgumentOutOfRangeException(DeviceInfoMatch deviceInfoMatch)
        {
            throw new ArgumentOutOfRangeException(nameof(deviceInfoMatch), deviceInfoMatch, "Unknown device match type");
        }

        private Option<TMatchingDevice> UnknownDevice(TDevice device)
        {
            // The product id is formatted as four upper-case hex digits, e.g. 0x4041.
            var message = $"Could not find firmware update info for {device.Name} (0x{device.ProductId.Value:X4}). It is not known.";
            Logger.LogWarning(message);
            return Option.None<TMatchingDevice>();
        }

        protected virtual Task<Option<TMatchingDevice>> CreateDfuModeMatchingDeviceAsync(TDevice device)
        {
            // By default we do not support DFU mode.
            return Task.FromResult(Option.None<TMatchingDevice>());
        }
    }
}
