/*
 * Creates a GnProtocolOverBluetoothLe for a device. It opens the BLE device by its id, takes the
 * first GATT service matching the GNP service UUID and opens it for shared read and write. It then
 * takes the first matching GNP characteristic and enables notifications or indications on it
 * before building the protocol object. The steps must run in this order, since each one needs the
 * object returned by the previous step. A missing service, characteristic or subscribe capability
 * raises GnpNotSupportedException, and a failed descriptor write raises
 * GattCommunicationException.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Le;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using BluetoothLeDevice = CytaDor.DeviceApis.Bluetooth.Le.BluetoothLeDevice;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp
{
    public interface IGnProtocolOverBluetoothLeFactory
    {
        Task<GnProtocolOverBluetoothLe> Create(BluetoothLeDevice device);
    }

    public class GnProtocolOverBluetoothLeFactory : IGnProtocolOverBluetoothLeFactory
    {
        private static readonly Guid GnpServiceId = new Guid("0000feff-0000-1000-8000-00805f9b34fb");
        private static readonly Guid GnpCharacteristicId = new Guid("8b5b80c0-ac6d-11e4-baef-0002a5d5c51b");

        public async Task<GnProtocolOverBluetoothLe> Create(BluetoothLeDevice device)
        {
            // The device object is disposed when Create returns; the protocol object keeps only
            // the service and characteristic obtained through it.
            using (var bleDevice = await BluetoothLEDevice.FromIdAsync(device.Id.Value!))
            {
                var gnpService = await GetGnpService(bleDevice);
                await gnpService.OpenAsync(GattSharingMode.SharedReadAndWrite);
                var gnpCharacteristic = await GetGnpCharacteristic(gnpService);
                await Subscribe(gnpCharacteristic);

                // Subscription is already enabled when the constructor attaches its ValueChanged
                // handler and starts the stream.
                return new GnProtocolOverBluetoothLe(gnpService, gnpCharacteristic);
            }
        }

        private static async Task<GattDeviceService> GetGnpService(BluetoothLEDevice device)
        {
            // A non-Success status and an empty result are treated the same way, as "not
            // supported".
            var result = await device!.GetGattServicesForUuidAsync(GnpServiceId);
            if (result.Status != GattCommunicationStatus.Success || result.Services.Count == 0)
                throw new GnpNotSupportedException($"The GNP GATT service was not found on the device");
            // When several services match, only the first is used; the same applies to
            // characteristics below.
            return result.Services[0];
        }

        private static async Task<GattCharacteristic> GetGnpCharacteristic(GattDeviceService gnpService)
        {
            var result = await gnpService.GetCharacteristicsForUuidAsync(GnpCharacteristicId);
            if (result.Status != GattCommunicationStatus.Success || result.Characteristics.Count == 0)
                throw new GnpNotSupportedException($"The GNP GATT characteristic was not found on the device");
            return result.Characteristics[0];
        }

        /// <summary>
        /// Returns true on success; every failure path throws instead, so a caller never receives
        /// false.
        /// </summary>
        private static async Task<bool> Subscribe(GattCharacteristic characteristic)
        {
            var properties = characteristic.CharacteristicProperties;
            var isNotifySupported = properties.HasFlag(GattCharacteristicProperties.Notify);
            var isIndicateSupported = properties.HasFlag(GattCharacteristicProperties.Indicate);

            if (!isIndicateSupported && !isNotifySupported)
                throw new GnpNotSupportedException("Cannot subscribe to the GNP characteristic");

            // If the characteristic supports both, Notify is chosen; Indicate is used only when
            // Notify is absent.
            var notificationSubscription = isNotifySupported
                ? GattClientCharacteristicConfigurationDescriptorValue.Notify
                : GattClientCharacteristicConfigurationDescriptorValue.Indicate;

            var communicationStatus = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(notificationSubscription);
            var success = communicationStatus == GattCommunicationStatus.Success;

            if (communicationStatus != GattCommunicationStatus.Success)
                throw new GattCommunicationException($"Could not subscribe to {characteristic.Uuid}: {communicationStatus}");

            return success;
        }
    }
}
