/*
 * Finds headsets reached through Fenlario USB dongles and publishes them as matching devices.
 * StartAsync starts a HID scanner filtered to the Fenlario vendor id. Each added device that the
 * factory classes as a dongle is handled on a background task. That task opens an FWU device on
 * the dongle, reads the headset's DFU product id at HS1, builds an OTA device, and reads its
 * serial number and product id. Results live in a concurrent dictionary keyed by the dongle's
 * instance id, and DeviceAdded and DeviceRemoved fire as entries enter and leave it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    public class ChildMatchingDeviceHub : IMatchingDeviceHub
    {
        private readonly ILogger logger;
        private readonly IUsbDeviceScannerFactory scannerFactory;

        private readonly IDeviceFactory deviceFactory;

        /// <summary>
        /// Keyed by the dongle's USB instance id rather than by the headset, so a dongle removal
        /// event finds its child.
        /// </summary>
        private readonly ConcurrentDictionary<UsbDeviceInstanceId, ChildMatchingDevice> childDevices = new ConcurrentDictionary<UsbDeviceInstanceId, ChildMatchingDevice>();
        /// <summary>
        /// Background creation tasks from the add handler. Every access locks the list itself,
        /// because the handler can add while StartAsync copies it.
        /// </summary>
        private readonly List<Task> deviceCreationTasks = new List<Task>();
        private bool disposedValue;

        public ChildMatchingDeviceHub(ILogger logger, IUsbDeviceScannerFactory scannerFactory, IDeviceFactory deviceFactory)
        {
            this.logger = logger;
            this.scannerFactory = scannerFactory;
            this.deviceFactory = deviceFactory;
        }

        public IReadOnlyList<MatchingDevice> GetDevices()
        {
            return childDevices.Values.ToArray();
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
            var scanner = scannerFactory.CreateScannerFor(
                new DeviceScannerConfiguration(
                    VendorId.Fenlario)
                { PublishHidAsUsb = false });

            scanner.UsbHidDeviceAdded += Scanner_UsbHidDeviceAdded;
            scanner.UsbHidDeviceRemoved += Scanner_UsbHidDeviceRemoved;

            await scanner.StartAsync();

            // Short pause so dongles already plugged in can raise their add events. A snapshot of
            // their creation tasks is then awaited. Tasks added after the snapshot are not awaited
            // here.
            await Task.Delay(200);

            Task[] pending;
            lock (deviceCreationTasks)
            {
                pending = deviceCreationTasks.ToArray();
            }

            await Task.WhenAll(pending);
        }

        private void Scanner_UsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            // Non-dongle HID devices are ignored entirely.
            if (deviceFactory.IsDongleDevice(e.Device))
            {
                lock (deviceCreationTasks)
                {
                    // Creation runs off the event thread; the task is kept so StartAsync can wait
                    // for it.
                    deviceCreationTasks.Add(Task.Run(() => OnDongleAdded(e.Device)));
                }
            }
        }

        private void Scanner_UsbHidDeviceRemoved(object sender, UsbHidDeviceEventArgs e)
        {
            // Removing a dongle removes its headset entry. A device that never produced an entry
            // raises no event.
            if (childDevices.TryRemove(e.Device.DeviceInstanceId, out var device))
            {
                DeviceRemoved?.Invoke(this, new MatchingDeviceEventArgs(device));
            }
        }

        private async Task OnDongleAdded(UsbHidDeviceInfo dongle)
        {
            var fwuDevice = await CreateFwuDeviceAsync(dongle);
            // CreateFwuDeviceAsync already logs factory failures and maps them to null, so nothing
            // more is needed here.
            if (fwuDevice == null)
            {
                return;
            }

            try
            {
                var productId = await fwuDevice.GetDfuPidAsync(Address.HS1);

                var otaDevice = deviceFactory.CreateOtaDevice(productId, fwuDevice);
                if (otaDevice == null)
                {
                    return;
                }

                var serialNumber = await otaDevice.GetSerialNumberAsync();
                // This is the product id reported by the OTA device, not the DFU product id read
                // above.
                var ota = await otaDevice.GetProductIdAsync();

                var child = new ChildMatchingDevice(serialNumber, ota, fwuDevice, otaDevice);

                // TryAdd keeps the first entry for an instance id, so a repeated add for the same
                // dongle raises no event.
                if (childDevices.TryAdd(dongle.DeviceInstanceId, child))
                {
                    DeviceAdded?.Invoke(this, new MatchingDeviceEventArgs(child));
                }
            }
            catch (GnpNackException)
            {
                // A NACK from the device ends the attempt quietly, with no entry and no log.
                return;
            }
            catch (Exception e)
            {
                var message = $"An unexpected exception occurred when looking for child devices: {e.Message}";
                logger.LogError(e, message);
                return;
            }
        }

        private async Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo device)
        {
            try
            {
                return await deviceFactory.CreateFwuDeviceAsync(device);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed creating FWU device.");
                return null;
            }
        }
    }
}
