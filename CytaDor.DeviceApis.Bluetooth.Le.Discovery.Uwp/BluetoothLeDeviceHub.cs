/*
 * Watches enabled audio-capture device interfaces through a Windows DeviceWatcher. For each
 * interface that has a container, it searches that container for a Bluetooth LE device and builds
 * it through the factory, with retries. Devices that pass the filter are stored under the audio
 * interface id and announced through DeviceAdded. Removing the interface disposes the stored
 * device and raises DeviceRemoved. StartAsync hooks the watcher and returns only after the first
 * enumeration has completed and every device creation started during it has finished. Most
 * creation failures raise DeviceDiscoveryError rather than throwing; an unsupported device, or a
 * container with no LE device, is only logged.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Linq;
using System.Collections.Concurrent;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceAbstractions.Queries;
using Windows.Devices.Bluetooth;
using CytaDor.DeviceApis.Bluetooth;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    public class BluetoothLeDeviceHub : IBluetoothLeDeviceHub
    {
        /// <summary>
        /// Pause after each failed factory attempt. The delay also follows the last failure, so a
        /// device that never gets created spends 3 × 250 = 750 ms waiting, on top of the factory
        /// calls themselves.
        /// </summary>
        private static readonly TimeSpan GattDetectionRetryInterval = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// The watcher is created here but neither started nor subscribed; that happens only in
        /// StartAsync.
        /// </summary>
        public BluetoothLeDeviceHub(ILogger<BluetoothLeDeviceHub> logger, IDeviceFilter deviceFilter, IBluetoothLeDeviceFactory deviceFactory)
        {
            this.deviceFilter = deviceFilter;
            this.deviceFactory = deviceFactory;
            audioInterfaceWatcher = CreateAudioDeviceWatcher();
            this.logger = logger;
        }

        /// <summary>
        /// Accepts every device and discards all log output.
        /// </summary>
        public BluetoothLeDeviceHub()
            : this(DeviceFilter.AllowAll)
        {
        }

        public BluetoothLeDeviceHub(IDeviceFilter deviceFilter)
            : this(NullLogger<BluetoothLeDeviceHub>.Instance, deviceFilter)
        {
        }

        /// <summary>
        /// The default factory shares the hub's logger.
        /// </summary>
        public BluetoothLeDeviceHub(ILogger<BluetoothLeDeviceHub> logger, IDeviceFilter deviceFilter)
            : this(logger, deviceFilter, new BluetoothLeDeviceFactory(logger))
        {
        }

        /// <summary>
        /// Matches only enabled audio-capture interfaces and asks for the ContainerId property, so
        /// CreateAndAnnounceDevice can read it from Properties.
        /// </summary>
        private static DeviceWatcher CreateAudioDeviceWatcher()
        {
            return DeviceInformation.CreateWatcher(
                Aqs.WhereEquals("System.Devices.InterfaceClassGuid", InterfaceClassId.AudioCapture)
                    .AndEquals("System.Devices.InterfaceEnabled", true).Query,
                new[] {
                    "System.Devices.ContainerId"
                },
                DeviceInformationKind.DeviceInterface);
        }

        public async Task StartAsync()
        {
            // Handlers are attached before Start so that no Added or EnumerationCompleted event is
            // raised before anything listens.
            audioInterfaceWatcher.Added += DeviceWatcher_Added;
            audioInterfaceWatcher.Removed += DeviceWatcher_Removed;
            audioInterfaceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;

            audioInterfaceWatcher.Start();

            await WaitForInitialEnumeration();
        }

        public event EventHandler<DeviceEventArgs<BluetoothLeDevice>> DeviceAdded;

        public event EventHandler<DeviceEventArgs<BluetoothLeDevice>> DeviceRemoved;

        public event EventHandler<DeviceDiscoveryErrorEventArgs> DeviceDiscoveryError;

        /// <summary>
        /// The variable it guards is initialDeviceCreationTasks, which is touched both by the Added
        /// handler and by WaitForInitialEnumeration.
        /// </summary>
        private readonly object enumerationLock = new object(); // A lock to ensure that an internal variable is not modified while accessed on another thread
        /// <summary>
        /// Keyed by the audio interface's DeviceInformation.Id, not by BluetoothLeDeviceId, because
        /// removal events carry only the interface id.
        /// </summary>
        private readonly ConcurrentDictionary<string, BluetoothLeDevice> devices = new ConcurrentDictionary<string, BluetoothLeDevice>();
        /// <summary>
        /// Completed once by EnumerationCompleted; TrySetResult makes any later completion a no-op.
        /// </summary>
        private readonly TaskCompletionSource<bool> initialEnumeration = new TaskCompletionSource<bool>();
        private IDeviceFilter deviceFilter;
        private IBluetoothLeDeviceFactory deviceFactory;
        private const int GattDetectionAttempts = 3;
        private readonly DeviceWatcher audioInterfaceWatcher;
        private readonly ILogger logger;
        /// <summary>
        /// Holds creation tasks started during the initial enumeration. It becomes null once
        /// WaitForInitialEnumeration takes it, and later additions are no longer tracked.
        /// </summary>
        private System.Collections.Generic.List<Task> initialDeviceCreationTasks = new System.Collections.Generic.List<Task>();

        /// <summary>
        /// A linear scan over the values, since the dictionary keys are interface ids and not
        /// device ids; returns None when no stored device matches.
        /// </summary>
        public Option<BluetoothLeDevice> Find(BluetoothLeDeviceId id)
        {
            return devices.Values.FirstOrNone(d => d.Id.Equals(id));
        }

        public DeviceCollection<BluetoothLeDevice, BluetoothLeDeviceId> GetAllDevices()
        {
            // Built from the stored values at the time of the call.
            return new DeviceCollection<BluetoothLeDevice, BluetoothLeDeviceId>(devices.Values);
        }

        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation newAudioDevice)
        {
            try
            {
                // Interfaces without a container cannot be searched, and already stored ids are
                // skipped. A creation still in progress is not yet stored; a duplicate from it is
                // dropped later by TryAdd.
                if ((!newAudioDevice.HasContainer()) || devices.ContainsKey(newAudioDevice.Id))
                {
                    return;
                }

                // Holding the lock keeps the task list from becoming null between the null check
                // and Add.
                lock (enumerationLock)
                {
                    // Creation runs on the thread pool so the watcher callback returns at once.
                    var createTask = Task.Run(() => CreateAndAnnounceDevice(newAudioDevice));
                    initialDeviceCreationTasks?.Add(createTask);
                }
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "Failed when an audio device was added: {DeviceName}", newAudioDevice.Name);
            }
        }

        private async Task CreateAndAnnounceDevice(DeviceInformation newAudioDevice)
        {
            try
            {
                var timer = System.Diagnostics.Stopwatch.StartNew();
                // The watcher query requested this property, so it is expected to be present as a
                // Guid.
                var containerId = (Guid)newAudioDevice.Properties["System.Devices.ContainerId"];
                using (var leDeviceSearcher = LeDeviceSearcher.StartNew(containerId))
                {
                    var gattSearchTimer = System.Diagnostics.Stopwatch.StartNew();
                    logger.LogDebug("Looking for GATT interface for {DeviceName}...", newAudioDevice.Name);

                    var leDeviceId = await leDeviceSearcher.WaitForLeDeviceInContainer();
                    // Null means no LE device appeared in the container, which is logged only and
                    // raises no error event.
                    if (leDeviceId == null)
                    {
                        logger.LogDebug("No GATT interface found for connected device {DeviceName} ({DeviceId})", newAudioDevice.Name, newAudioDevice.Id);
                        return;
                    }

                    logger.LogDebug("GATT interface found for {DeviceName} after {Elapsed}", newAudioDevice.Name, gattSearchTimer.Elapsed);

                    var attempts = 0;
                    Option<BluetoothLeDevice> createdDevice = Option.None<BluetoothLeDevice>();
                    // Runs until a device exists or three attempts have failed. A None result or a
                    // DeviceDiscoveryException counts as a failed attempt. Any other exception
                    // leaves the loop and reaches the outer catches.
                    while (attempts < GattDetectionAttempts && !createdDevice.Any())
                    {
                        try
                        {
                            createdDevice = await deviceFactory.CreateAsync(leDeviceId);
                        }
                        catch (DeviceDiscoveryException dde)
                        {
                            logger.LogInformation(dde.Message);
                        }
                        if (!createdDevice.Any())
                        {
                            logger.LogDebug("Failed attempt to created Bluetooth LE device for {DeviceName}. Attempt {CurrentAttempt} of {TotalAttempts}.", newAudioDevice.Name, (attempts + 1), GattDetectionAttempts);
                            attempts++;
                            await Task.Delay(GattDetectionRetryInterval);
                        }
                    }
                    // The count is 0 or 1, because the Option holds at most one device.
                    logger.LogDebug("Bluetooth LE device search found {DeviceCount} device(s) after {Elapsed}", createdDevice.Count(), timer.Elapsed);
                    // The first action runs when a device was created; the second runs after all
                    // three attempts have failed.
                    createdDevice.When(
                        newDevice =>
                        {
                            OnConnectedDevice(newAudioDevice.Id, newDevice);
                        },
                        () =>
                        {
                            logger.LogDebug("Could not create Bluetooth LE device for newly connected device {DeviceName}", newAudioDevice.Name);
                            OnDeviceAddedFailed(newAudioDevice);
                        });
                }
            }
            catch (UnsupportedBluetoothLeDeviceException ueexc)
            {
                // Unsupported devices are logged without raising DeviceDiscoveryError.
                logger.LogDebug(ueexc, "Cannot create Bluetooth LE device for {DeviceName}", newAudioDevice.Name);
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "A Bluetooth LE device could not be added.");
                // Any other failure, including one thrown by the factory or the searcher, is
                // reported to subscribers.
                OnDeviceAddedFailed(newAudioDevice);
            }
        }

        private void OnDeviceAddedFailed(DeviceInformation deviceInfo, string details = "No Details")
        {
            try
            {
                var error = new DeviceDiscoveryError(deviceInfo.Id, deviceInfo.Name, details);
                // Handler exceptions are caught here so they do not reach the creation task.
                DeviceDiscoveryError?.Invoke(this, new DeviceDiscoveryErrorEventArgs(error));
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "An error occurred while reporting a Bluetooth LE device discovery failure for device {DeviceName} ({DeviceId}).", deviceInfo.Name, deviceInfo.Id);
            }
        }

        private void OnConnectedDevice(string id, BluetoothLeDevice device)
        {
            // Devices the filter rejects are neither stored nor announced.
            if (deviceFilter.AcceptDevice(device))
            {
                // TryAdd fails when another creation for the same interface id has already stored
                // a device; the loser is not announced.
                if (devices.TryAdd(id, device))
                {
                    logger.LogDebug("Bluetooth LE device added: {DeviceName} ({DeviceId})", device.Name, device.Id);
                    try
                    {
                        DeviceAdded?.Invoke(this, new DeviceEventArgs<BluetoothLeDevice>(device));
                    }
                    catch (Exception exc)
                    {
                        logger.LogError(exc, "Announcing addition of {DeviceName} failed.", device.Name);
                    }
                }
            }
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            try
            {
                // Only stored devices are handled. The device is disposed after the DeviceRemoved
                // handlers return, so handlers must not keep it for later use.
                if (devices.TryRemove(args.Id, out BluetoothLeDevice device))
                {
                    using (device)
                    {
                        logger.LogDebug("Bluetooth LE device removed: {DeviceName} ({DeviceId})", device.Name, device.Id);
                        DeviceRemoved?.Invoke(this, new DeviceEventArgs<BluetoothLeDevice>(device));
                    }
                }
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "An error occurred while removing Bluetooth LE device {DeviceId}.", args.Id);
            }
        }

        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            // TrySetResult, unlike SetResult, does not throw if enumeration completes a second
            // time.
            initialEnumeration.TrySetResult(true);
        }

        private async Task WaitForInitialEnumeration()
        {
            var timer = System.Diagnostics.Stopwatch.StartNew();

            // Added events raised before this point have each queued a creation task.
            await initialEnumeration.Task;

            System.Collections.Generic.List<Task> initTasks;
            // The list is taken and nulled in one locked step. Tasks added before the swap are
            // awaited; Added events after it start untracked tasks.
            lock (enumerationLock)
            {
                initTasks = initialDeviceCreationTasks;
                initialDeviceCreationTasks = null;
            }

            if (initTasks != null)
            {
                // Each creation task catches its own exceptions, so one failed device does not
                // fault this wait.
                await Task.WhenAll(initTasks);
            }
            // The count covers only devices that passed the filter and were stored.
            logger.LogDebug("Initial Bluetooth LE device enumeration completed in {Elapsed}. {DeviceCount} devices found.", timer.Elapsed, devices.Count);
        }

    }
}
