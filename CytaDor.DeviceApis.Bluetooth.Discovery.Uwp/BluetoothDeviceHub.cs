/*
 * Tracks the paired and connected Bluetooth devices of one protocol and announces each change
 * through DeviceAdded and DeviceRemoved. StartAsync starts the radio listener first, then starts a
 * DeviceWatcher only while the radio is on; the radio events later start and stop that watcher.
 * Each watcher Added callback creates a device on a background task through the retry-wrapped
 * factory, filters it and stores it in a concurrent dictionary keyed by Id. Removals go through
 * the subclass's ParseId to find the key. When the radio is on at start, StartAsync waits until
 * the first enumeration and every device creation it triggered have finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.Queries;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    /// <summary>
    /// Subclasses supply only ParseId, which maps a watcher ID string to the same TId that the
    /// factory puts on created devices.
    /// </summary>
    public abstract class BluetoothDeviceHub<TDevice, TId> : IDeviceHub<TDevice, TId>
        where TDevice : BluetoothDevice<TId>
        where TId : IDeviceId
    {
        /// <summary>
        /// Created once in the constructor and reused, so radio on/off cycles restart this same
        /// watcher rather than creating new ones.
        /// </summary>
        private readonly DeviceWatcher deviceWatcher;
        private readonly ILogger logger;
        private readonly AepProtocol protocolId;
        private readonly IDeviceFilter deviceFilter;
        private readonly IBluetoothDeviceFactory<TDevice, TId> deviceFactory;
        private readonly IBluetoothRadioListener radioListener;

        protected BluetoothDeviceHub(
            AepProtocol protocolId,
            IBluetoothDeviceFactory<TDevice, TId> deviceFactory,
            IDeviceFilter deviceFilter = null,
            ILogger logger = null,
            IBluetoothRadioListener radioListener = null)
        {
            this.logger = logger ?? NullLogger.Instance;
            this.protocolId = protocolId;
            // Without a filter every created device is accepted.
            this.deviceFilter = deviceFilter ?? DeviceFilter.AllowAll;

            // The given factory is always wrapped in a retry decorator; a null factory throws
            // ArgumentNullException here.
            this.deviceFactory =
                new RetryBluetoothDeviceFactory<TDevice, TId>(
                    protocolId,
                    deviceFactory ??
                    throw new ArgumentNullException(nameof(deviceFactory)), this.logger);

            this.radioListener = radioListener ?? new BluetoothRadioListener(this.logger);

            // Requesting the creation properties means the DeviceInformation passed to the factory
            // carries address, connection state, vendor and product IDs.
            this.deviceWatcher = DeviceInformation.CreateWatcher(
                DeviceQuery.PairedAndConnectedBluetoothDevices(protocolId).Query,
                DevicePropertyName.CreationProperties,
                DeviceInformationKind.AssociationEndpoint);
        }

        public event EventHandler<DeviceEventArgs<TDevice>> DeviceAdded;
        public event EventHandler<DeviceEventArgs<TDevice>> DeviceRemoved;

        public Option<TDevice> Find(TId id) =>
            devices.TryGetValue(id, out TDevice device)
                ? Option.Some(device)
                : Option.None<TDevice>();

        public DeviceCollection<TDevice, TId> GetAllDevices() =>
            new DeviceCollection<TDevice, TId>(devices.Values);

        public async Task StartAsync()
        {
            // Must run first: IsRadioOn is false until the listener has found a radio, so starting
            // the listener later would skip the watcher.
            await this.radioListener.StartAsync();

            // Handlers are attached before Start so no early Added or EnumerationCompleted
            // callback is lost.
            this.deviceWatcher.Added += DeviceWatcher_Added;
            this.deviceWatcher.Removed += DeviceWatcher_Removed;
            this.deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;

            this.radioListener.RadioOn += this.RadioOn;
            this.radioListener.RadioOff += this.RadioOff;

            // With the radio off or absent, StartAsync returns at once; the watcher starts later
            // from RadioOn, if ever.
            if (this.radioListener.IsRadioOn())
            {
                this.deviceWatcher.Start();
                await WaitForInitialEnumeration();
            }
        }

        private void RadioOn(object sender, EventArgs e)
        {
            try
            {
                this.deviceWatcher.Start();
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than thrown back into the radio listener's event
                // call.
                this.logger.LogError(ex, $"An error occurred while handling Bluetooth radio on event.");
            }
        }

        private void RadioOff(object sender, EventArgs e)
        {
            try
            {
                this.deviceWatcher.Stop();
                // Once the watcher stops, every known device is removed and DeviceRemoved fires
                // for each.
                RemoveAllDevices();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"An error occurred while handling Bluetooth radio off event.");
            }
        }

        /// <summary>
        /// Makes adding a creation task atomic with respect to the list being taken and nulled in
        /// WaitForInitialEnumeration.
        /// </summary>
        private readonly object enumerationLock = new object();
        private readonly ConcurrentDictionary<TId, TDevice> devices = new ConcurrentDictionary<TId, TDevice>();
        /// <summary>
        /// Completes on the first EnumerationCompleted; TrySetResult makes completions after later
        /// watcher restarts no-ops.
        /// </summary>
        private readonly TaskCompletionSource<bool> initialEnumeration = new TaskCompletionSource<bool>();
        /// <summary>
        /// Holds creation tasks from the initial enumeration only; set to null once they are
        /// awaited, so later Added events are not tracked.
        /// </summary>
        private List<Task> initialDeviceCreationTasks = new List<Task>();

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            lock (this.enumerationLock)
            {
                // Creation runs off the watcher callback; the lock ensures a task is either in the
                // list that gets awaited or not tracked at all.
                var task = Task.Run(() => CreateAndAnnounceDevice(args));
                this.initialDeviceCreationTasks?.Add(task);
            }
        }

        /// <summary>
        /// Exceptions from the factory or from DeviceAdded handlers are caught and logged, so these
        /// tasks do not fault and Task.WhenAll does not throw.
        /// </summary>
        private async Task CreateAndAnnounceDevice(DeviceInformation args)
        {
            try
            {
                (await this.deviceFactory.CreateAsync(args)).When(OnConnectedDevice,
                    () => this.logger.LogDebug(
                        "Could not retrieve required properties of new connected device {DeviceName}", args.Name));
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "A {DeviceType} could not be added.", typeof(TDevice).Name);
            }
        }

        private void OnConnectedDevice(TDevice device)
        {
            // The filter runs first; TryAdd fails for an Id already present, so a duplicate keeps
            // the first device and raises no event.
            if (this.deviceFilter.AcceptDevice(device) && this.devices.TryAdd(device.Id, device))
            {
                this.logger.LogDebug(
                    "{ProtocolName} added: {DeviceName} ({DeviceId})", this.protocolId.Name, device.Name, device.Id);
                DeviceAdded?.Invoke(this, new DeviceEventArgs<TDevice>(device));
            }
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            try
            {
                // A ParseId failure is caught and logged together with the raw watcher ID.
                OnRemoved(ParseId(args.Id));
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "An error occurred while removing a device with ID {DeviceId}.", args.Id);
            }
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            this.initialEnumeration.TrySetResult(true);
        }

        private async Task WaitForInitialEnumeration()
        {
            var timer = Stopwatch.StartNew();
            // Has no timeout; this waits until the watcher reports EnumerationCompleted.
            await this.initialEnumeration.Task;

            List<Task> tasks;
            lock (this.enumerationLock)
            {
                tasks = this.initialDeviceCreationTasks;
                this.initialDeviceCreationTasks = null;
            }

            if (tasks != null)
            {
                await Task.WhenAll(tasks);
            }

            this.logger.LogDebug(
                "Initial {ProtocolName} device enumeration completed in {ElapsedTime}. {DeviceCount} devices found.",
                this.protocolId.Name, timer.Elapsed, this.devices.Count);
        }

        private void RemoveAllDevices()
        {
            // ToArray takes a copy of the keys so OnRemoved can remove entries during the loop.
            foreach (var id in this.devices.Keys.ToArray())
            {
                OnRemoved(id);
            }
        }

        private void OnRemoved(TId deviceId)
        {
            try
            {
                // An ID that was never stored, such as a filtered or failed device, is removed
                // silently with no event.
                if (devices.TryRemove(deviceId, out TDevice device))
                {
                    this.logger.LogDebug(
                        "{ProtocolName} removed: {DeviceName} ({DeviceId})", this.protocolId.Name, device.Name, device.Id);
                    DeviceRemoved?.Invoke(this, new DeviceEventArgs<TDevice>(device));
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "An error occurred while removing a {DeviceType} with ID {DeviceId}.", typeof(TDevice).Name, deviceId);
            }
        }

        protected abstract TId ParseId(string value);
    }
}
