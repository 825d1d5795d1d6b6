/*
 * Resolves a Bluetooth LE device id into an optional device wrapper that carries the device's
 * address, name and its Device Information service data. CreateAsync opens the WinRT device,
 * rejects some devices by name, then calls GetDeviceInformation, which calls GetDeviceInfoService
 * and reads the PnP ID and software revision characteristics. The opened WinRT device is handed to
 * the wrapper on success and disposed here if building the wrapper fails.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using CytaDor.DeviceApis.Bluetooth;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;
using Option = CytaDor.DeviceApis.ModelBase.Option;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    public class BluetoothLeDeviceFactory : IBluetoothLeDeviceFactory
    {
        private readonly ILogger _logger;

        public BluetoothLeDeviceFactory(ILogger logger)
        {
            _logger = logger;
        }

        public async Task<Option<BluetoothLeDevice>> CreateAsync(BluetoothLeDeviceId id)
        {
            var device = await BluetoothLEDevice.FromIdAsync(id.Value);
            // A missing device is reported as an empty Option rather than an exception, so callers
            // must check for None.
            if (device == null)
            {
                _logger.LogWarning("No Bluetooth device found from the provided ID");
                return Option.None<BluetoothLeDevice>();
            }

            // This name check runs before any GATT access and throws instead of returning None.
            if (device.Name.Contains("Evolve2"))
            {
                throw new UnsupportedBluetoothLeDeviceException("The device is an Evolve2 headset, which does not fully support Bluetooth LE.");
            }

            try
            {
                var deviceService = await GetDeviceInformation(device);
                var address = new BluetoothAddress(device.BluetoothAddress);

                return Option.Some<BluetoothLeDevice>(new BluetoothLeUwpDevice(
                    id,
                    device,
                    address,
                    device.Name,
                    deviceService,
                    _logger));
            }
            catch
            {
                // The wrapper never took ownership of the device on this path, so it is released
                // here; the bare throw keeps the original exception and stack.
                device.Dispose();
                throw;
            }
        }

        private static async Task<DeviceInformationServiceInfo> GetDeviceInformation(BluetoothLEDevice device)
        {
            var deviceInfoService = await GetDeviceInfoService(device);

            try
            {
                // Both characteristics are required; if either read yields no value, discovery
                // fails below.
                var pnpId = (await deviceInfoService.GetCharacteristicValue(GattCharacteristicUuids.PnpId)).SomeOrDefault();
                var firmwareVersion = (await deviceInfoService.GetCharacteristicValue(GattCharacteristicUuids.SoftwareRevisionString)).SomeOrDefault();

                if (pnpId == null || firmwareVersion == null)
                {
                    throw new DeviceDiscoveryException("Could not retrieve PnP ID or firmware version from the Device Information service.");
                }

                var pnpIdBytes = pnpId.ToArray();

                // The PnP ID layout puts a source byte at index 0, then vendor and product ids as
                // little-endian 16-bit values. For example, bytes 1 and 2 of 0x34 and 0x12 give
                // vendor id 0x1234.
                var vendorId = new VendorId((pnpIdBytes[2] << 8) + pnpIdBytes[1]);
                var productId = new ProductId((pnpIdBytes[4] << 8) + pnpIdBytes[3]);
                var version = FirmwareVersion.Parse(Encoding.ASCII.GetString(firmwareVersion.ToArray()));

                return new DeviceInformationServiceInfo(vendorId, productId, version);
            }
            finally
            {
                // Runs whether or not parsing threw, so the GATT service handle is released on
                // every path.
                deviceInfoService?.Dispose();
            }
        }

        private static async Task<GattDeviceService> GetDeviceInfoService(BluetoothLEDevice device)
        {
            // Uncached asks the device itself instead of the system's cached service list.
            var service = await device.GetGattServicesForUuidAsync(GattServiceUuids.DeviceInformation, BluetoothCacheMode.Uncached);
            if (service.Status != GattCommunicationStatus.Success)
            {
                throw new DeviceDiscoveryException($"No Device Information service found for the Bluetooth LE device: {service.Status}");
            }

            // Only the first matching service is used if several are returned.
            return service.Services.FirstOrDefault()
                ?? throw new DeviceDiscoveryException("Device Information service reported success but contained no services.");
        }
    }
}
