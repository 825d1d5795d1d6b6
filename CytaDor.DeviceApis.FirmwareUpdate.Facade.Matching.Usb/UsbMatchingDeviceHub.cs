/*
 * Tracks firmware-update candidates attached over USB and publishes them through DeviceAdded and
 * DeviceRemoved. StartAsync creates a scanner for the vendor id, attaches four handlers, starts
 * the scanner and then waits for the creation tasks the handlers have queued so far. A HID arrival
 * either triggers a full rescan of the devices known to the VS3K scanner, or becomes the device
 * plus an optional desk hub, stored under its USB instance id. Plain USB arrivals only produce
 * recoverable devices. State lives in two concurrent dictionaries, one keyed by instance id and
 * one by serial number, and GetDevices flattens both.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    public sealed class UsbMatchingDeviceHub : IMatchingDeviceHub
    {
        private readonly ILogger logger;
        private readonly IUsbDeviceScannerFactory scannerFactory;
        private readonly IUsbFwuDeviceFactory fwuDeviceFactory;
        private readonly IDeviceFwuInfoRepository deviceInfoRepository;
        private readonly IVS3KDeviceScanner vs3kDeviceScanner;
        /// <summary>
        /// Pause before the second and third scan attempt when a VS3K scan comes back empty.
        /// </summary>
        private readonly TimeSpan reachScanRetryDelay;

        /// <summary>
        /// Stays null until StartAsync runs; Dispose checks for that before detaching handlers.
        /// </summary>
        private IUsbDeviceScanner scanner;

        /// <summary>
        /// Chains to the full constructor with a one-second retry delay.
        /// </summary>
        public UsbMatchingDeviceHub(ILogger logger, IUsbDeviceScannerFactory scannerFactory,
            IUsbFwuDeviceFactory fwuDeviceFactory, IDeviceFwuInfoRepository deviceInfoRepository,
            IVS3KDeviceScanner vs3kDeviceScanner)
            : this(
                logger,
                scannerFactory,
                fwuDeviceFactory,
                deviceInfoRepository,
                vs3kDeviceScanner,
                TimeSpan.FromSeconds(1))
        {
        }

        public UsbMatchingDeviceHub(ILogger logger, IUsbDeviceScannerFactory scannerFactory,
            IUsbFwuDeviceFactory fwuDeviceFactory, IDeviceFwuInfoRepository deviceInfoRepository,
            IVS3KDeviceScanner vs3kDeviceScanner, TimeSpan reachScanRetryDelay)
        {
            this.logger = logger;
            this.scannerFactory = scannerFactory;
            this.fwuDeviceFactory = fwuDeviceFactory;
            this.deviceInfoRepository = deviceInfoRepository;
            this.vs3kDeviceScanner = vs3kDeviceScanner;
            this.reachScanRetryDelay = reachScanRetryDelay;
        }

        /// <summary>
        /// One instance id maps to every matching device created from it, so one removal event
        /// withdraws the device and its hub together.
        /// </summary>
        private readonly ConcurrentDictionary<UsbDeviceInstanceId, IReadOnlyList<MatchingDevice>>
            devices = new ConcurrentDictionary<UsbDeviceInstanceId, IReadOnlyList<MatchingDevice>>();

        /// <summary>
        /// Holds the VS3K-scanned devices by serial number; its contents are reconciled as a whole
        /// set on each resync, not per USB event.
        /// </summary>
        private readonly ConcurrentDictionary<SerialNumber, ReachMatchingDevice>
            reachDevices = new ConcurrentDictionary<SerialNumber, ReachMatchingDevice>();

        /// <summary>
        /// Filled from scanner event handlers and awaited in StartAsync; List&lt;Task&gt; is not
        /// thread-safe, so it is only used under a lock on itself.
        /// </summary>
        private readonly List<Task> deviceCreationTasks = new List<Task>();

        /// <summary>
        /// Lets only one resync run at a time, so concurrent arrivals and removals cannot
        /// interleave their add and remove passes.
        /// </summary>
        private readonly SemaphoreSlim reachSyncSemaphore = new SemaphoreSlim(1, 1);

        public event EventHandler<MatchingDeviceEventArgs> DeviceAdded;
        public event EventHandler<MatchingDeviceEventArgs> DeviceRemoved;

        /// <summary>
        /// Returns a snapshot array; later additions or removals do not change it.
        /// </summary>
        public IReadOnlyList<MatchingDevice> GetDevices()
        {
            return devices.Values.SelectMany(d => d).Concat(reachDevices.Values).ToArray();
        }

        public async Task StartAsync()
        {
            scanner = scannerFactory.CreateScannerFor(
                new DeviceScannerConfiguration(VendorId.Fenlario) {PublishHidAsUsb = false});

            // The handlers are attached before the scanner starts, so any events raised while it
            // starts are handled.
            scanner.UsbHidDeviceAdded += Scanner_UsbHidDeviceAdded;
            scanner.UsbHidDeviceRemoved += Scanner_UsbHidDeviceRemoved;
            scanner.UsbDeviceAdded += Scanner_UsbDeviceAdded;
            scanner.UsbDeviceRemoved += Scanner_UsbDeviceRemoved;

            await scanner.StartAsync();
            
            // Tasks queued after the snapshot below, such as those for events arriving after this
            // 200 ms pause, are not awaited by StartAsync.
            await Task.Delay(200);

            Task[] pending;
            lock (deviceCreationTasks)
            {
                pending = deviceCreationTasks.ToArray();
            }

            // OnHidDeviceAdded catches its own exceptions, but a resync queued by a removal does
            // not, so its failure would fault this await. An empty array completes at once.
            await Task.WhenAll(pending);
        }

        private void Scanner_UsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            lock (deviceCreationTasks)
            {
                // The work runs on the thread pool, so the handler returns at once; the task is
                // recorded under the lock so StartAsync can await it.
                deviceCreationTasks.Add(Task.Run(() => OnHidDeviceAdded(e.Device)));
            }
        }

        private async Task OnHidDeviceAdded(UsbHidDeviceInfo device)
        {
            try
            {
                // Devices known to the VS3K scanner skip the factory entirely and trigger a resync
                // of the serial-keyed set.
                if (IsFenlarioReach(device))
                {
                    await SyncFenlarioReachDevices(device);
                    return;
                }

                // An empty result from the factory means nothing is published for this device.
                if ((await fwuDeviceFactory.CreateAsync(device)).TryGet(out var fwuDevice))
                {
                    await OnHidDeviceAdded(device, fwuDevice);
                }
            }
            catch (Exception ex)
            {
                var message = $"Failed to create USB HID matching device for {device.DeviceInstanceId}";
                logger.LogError(ex, message);
            }
        }

        private async Task OnHidDeviceAdded(UsbHidDeviceInfo device, IFwuDevice fwuDevice)
        {
            // The recoverable check comes first, so a device implementing both interfaces is
            // published as recoverable, with no serial read or hub probe.
            if (fwuDevice is IRecoverableDevice recoverableDevice)
            {
                OnDeviceAdded(device.DeviceInstanceId,
                    new RecoverableMatchingDevice(device, recoverableDevice));
            }
            else if (fwuDevice is IDevice gnpDevice)
            {
                var serialNumber = await gnpDevice.GetSerialNumberAsync();
                var matchingDevices = new List<MatchingDevice>
                {
                    new UsbMatchingDevice(serialNumber, gnpDevice, device)
                };
                
                // The hub entry is optional. Only the device itself is published when no hub
                // serial is found or the repository has no entry for the hub's product id.
                if ((await GetHubSerialNumber(gnpDevice)).TryGet(out var hubSerialNumber))
                {
                    var hubDevice = await CreateHub(gnpDevice, hubSerialNumber);
                    if (hubDevice != null)
                    {
                        matchingDevices.Add(hubDevice);
                    }
                }
                
                // Events fire only after every read has finished, so listeners see the device and
                // its hub together.
                OnDeviceAdded(device.DeviceInstanceId, matchingDevices);
            }
        }
        
        private void Scanner_UsbHidDeviceRemoved(object sender, UsbHidDeviceEventArgs e)
        {
            // These devices are never stored under an instance id, so their removal also runs a
            // resync instead of a lookup by instance id.
            if (IsFenlarioReach(e.Device))
            {
                lock (deviceCreationTasks)
                {
                    deviceCreationTasks.Add(Task.Run(() => SyncFenlarioReachDevices(e.Device)));
                }
                return;
            }

            // Does nothing for an id that was never added, such as a device the factory rejected.
            OnDeviceRemoved(e.Device.DeviceInstanceId);
        }

        private void Scanner_UsbDeviceAdded(object sender, UsbDeviceEventArgs e)
        {
            try
            {
                // This runs synchronously and queues no task, so StartAsync never waits on it.
                // Plain USB devices are published only when the factory yields a recoverable
                // device.
                fwuDeviceFactory.CreateRecoverableDevice(e.Device).WhenSome(recoverableDevice =>
                {
                    OnDeviceAdded(e.Device.DeviceInstanceId,
                        new RecoverableMatchingDevice(e.Device, recoverableDevice));
                });
            }
            catch (Exception ex)
            {
                var message = $"Failed to create USB matching device for {e.Device.DeviceInstanceId}";
                logger.LogError(ex, message);
            }
        }

        private void Scanner_UsbDeviceRemoved(object sender, UsbDeviceEventArgs e)
        {
            OnDeviceRemoved(e.Device.DeviceInstanceId);
        }

        private static async Task<Option<SerialNumber>> GetHubSerialNumber(IDevice device)
        {
            try
            {
                // This product id is treated as having no desk hub, so no hub query is sent.
                if (device.NormalModeProductId == DfuProductId.Link950)
                {
                    return Option.None<SerialNumber>();
                }

                // Any exception from this query is swallowed below and reported as no hub.
                return Option.Some(await device.GetSerialNumberAsync(Address.DESK_HUB));
            }
            catch (Exception)
            {
                return Option.None<SerialNumber>();
            }
        }

        private async Task<HubMatchingDevice> CreateHub(IDevice gnpDevice, SerialNumber hubSerialNumber)
        {
            var productId = await gnpDevice.GetProductIdAsync(Address.DESK_HUB);
            // Only the first repository entry for the vendor and product id is used; with none,
            // null is returned and the caller skips the hub.
            var device = deviceInfoRepository.GetDevices(VendorId.Fenlario, productId).FirstOrDefault();
            if (device == null)
            {
                return null;
            }
            return new HubMatchingDevice(hubSerialNumber, device, gnpDevice);
        }

        private void OnDeviceAdded(UsbDeviceInstanceId instanceId, MatchingDevice device)
        {
            OnDeviceAdded(instanceId, new[] { device });
        }

        private void OnDeviceAdded(UsbDeviceInstanceId instanceId, IReadOnlyList<MatchingDevice> newDevices)
        {
            // If the id is already present, the new list is dropped and no events fire, so a
            // repeated arrival publishes nothing new.
            if (devices.TryAdd(instanceId, newDevices))
            {
                foreach (var newDevice in newDevices)
                {
                    DeviceAdded?.Invoke(this, new MatchingDeviceEventArgs(newDevice));
                }
            }
        }

        private void OnDeviceRemoved(UsbDeviceInstanceId instanceId)
        {
            if (devices.TryRemove(instanceId, out var matchingDevices))
            {
                foreach (var device in matchingDevices)
                {
                    DeviceRemoved?.Invoke(this, new MatchingDeviceEventArgs(device));
                }
            }
        }

        private bool IsFenlarioReach(UsbHidDeviceInfo device)
        {
            // Membership depends only on the product id under the vendor id.
            return vs3kDeviceScanner.IsKnownDevice(VendorId.Fenlario.Value, device.ProductId.Value);
        }

        private async Task SyncFenlarioReachDevices(UsbHidDeviceInfo device)
        {
            await this.reachSyncSemaphore.WaitAsync();
            try
            {
                // Only the triggering device's product id is scanned, yet the pass further down
                // removes every stored serial missing from this scan, including entries of other
                // product ids.
                var productIds = new[] { device.ProductId.Value };

                IReadOnlyList<VS3KDevice> scannedDevices = Array.Empty<VS3KDevice>();
                // Up to three scans, with the retry delay before the second and third. With the
                // one-second default, an absent device costs about two seconds before the empty
                // result is accepted and all entries are removed.
                for (var scanAttempt = 1; scanAttempt <= 3; scanAttempt++)
                {
                    if (scanAttempt > 1)
                    {
                        await Task.Delay(reachScanRetryDelay);
                    }

                    scannedDevices = await ScanFenlarioReachDevices(productIds);

                    if (scannedDevices.Any())
                    {
                        break;
                    }
                }
                
                // Duplicate serials in one scan keep only their first entry, so ToDictionary never
                // sees a duplicate key. new Version throws on a malformed firmware string before
                // the dictionary is touched.
                var scannedDevicesBySerial = scannedDevices
                    .Select(reachDevice => new ReachMatchingDevice(
                        device.VendorId,
                        device.ProductId,
                        reachDevice.SerialNumber.Value,
                        new Version(reachDevice.SystemFirmwareVersion)))
                    .GroupBy(reachDevice => reachDevice.SerialNumber)
                    .Select(group => group.First())
                    .ToDictionary(reachDevice => reachDevice.SerialNumber);

                // TryAdd inside the filter makes events fire only for new serials; an existing
                // entry keeps its old object even if its firmware version has changed.
                foreach (var scanResult in scannedDevicesBySerial.Where(scanResult =>
                             this.reachDevices.TryAdd(scanResult.Key, scanResult.Value)))
                {
                    DeviceAdded?.Invoke(this, new MatchingDeviceEventArgs(scanResult.Value));
                }

                // Serials absent from this scan are removed, each raising DeviceRemoved once if
                // TryRemove succeeds.
                foreach (var serialNumber in this.reachDevices.Keys.Where(serialNumber =>
                             !scannedDevicesBySerial.ContainsKey(serialNumber)).ToArray())
                {
                    if (this.reachDevices.TryRemove(serialNumber, out var removedDevice))
                    {
                        DeviceRemoved?.Invoke(this, new MatchingDeviceEventArgs(removedDevice));
                    }
                }
            }
            finally
            {
                // Released in finally, so a failed scan or version parse does not block later
                // resyncs.
                reachSyncSemaphore.Release();
            }
        }

        private Task<IReadOnlyList<VS3KDevice>> ScanFenlarioReachDevices(IReadOnlyList<int> productIds)
        {
            return vs3kDeviceScanner.ScanDevicesAsync(VendorId.Fenlario.Value, productIds);
        }

        /// <summary>
        /// Detaches the four handlers so later scanner events no longer reach this hub; before
        /// StartAsync the scanner is null and nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (scanner != null)
            {
                scanner.UsbHidDeviceAdded -= Scanner_UsbHidDeviceAdded;
                scanner.UsbHidDeviceRemoved -= Scanner_UsbHidDeviceRemoved;
                scanner.UsbDeviceAdded -= Scanner_UsbDeviceAdded;
                scanner.UsbDeviceRemoved -= Scanner_UsbDeviceRemoved;
            }
        }
    }
}
