/*
 * Adapts a Windows BluetoothLEDevice to the library's BluetoothLeDevice. Identity, address, name
 * and the vendor, product and firmware values go to the base constructor. A GATT lookup queries
 * the device by service UUID and wraps the first match. Disposing the adapter also disposes the
 * Windows device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    internal class BluetoothLeUwpDevice : BluetoothLeDevice
    {
        private BluetoothLEDevice bluetoothLeDevice;
        private ILogger logger;

        public BluetoothLeUwpDevice(BluetoothLeDeviceId id, BluetoothLEDevice device, BluetoothAddress address, string name, DeviceInformationServiceInfo deviceInformation, ILogger logger)
            : base(id, address, name, deviceInformation.VendorId, deviceInformation.ProductId, deviceInformation.FirmwareVersion)
        {
            bluetoothLeDevice = device;
            // Falls back to a no-op logger so the GATT service wrapper always receives one.
            this.logger = logger ?? NullLogger.Instance;
        }

        public override async Task<Option<IGattService>> FindGattServiceAsync(GattServiceId serviceId, CancellationToken cancellationToken)
        {
            // Uncached mode reads the services from the device rather than from the system cache.
            GattDeviceServicesResult result =
                await bluetoothLeDevice.GetGattServicesForUuidAsync(serviceId.Value, BluetoothCacheMode.Uncached);

            // A failed status and an empty result are both reported as None rather than as an
            // error.
            if (result.Status != GattCommunicationStatus.Success || result.Services.Count == 0)
            {
                return Option.None<IGattService>();
            }
            // When several services share the UUID, only the first is used.
            return Option.Some((IGattService)new UwpGattService(logger, serviceId, result.Services[0]));
        }

        protected override void Dispose(bool disposing)
        {
            bluetoothLeDevice?.Dispose();
            base.Dispose(disposing);
        }
    }
}
