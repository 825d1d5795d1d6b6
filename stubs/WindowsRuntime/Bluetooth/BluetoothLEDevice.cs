// Stand-in for Windows.Devices.Bluetooth.BluetoothLEDevice and BluetoothCacheMode (Windows
// Runtime): a Bluetooth LE headset of the simulator, with its GATT services.
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Simulation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothCacheMode
    {
        Cached = 0,
        Uncached = 1,
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly IReadOnlyList<GattDeviceService> services;

        private BluetoothLEDevice(SimulatedBluetoothDevice device)
        {
            DeviceId = device.EndpointId;
            Name = device.Device.Name;
            BluetoothAddress = device.Address;
            services = SimulatedGatt.Services(device);
        }

        public string DeviceId { get; }

        public string Name { get; }

        public ulong BluetoothAddress { get; }

        /// <summary>
        /// Null when no Bluetooth LE device has the id, as on Windows.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromIdAsync(string deviceId) =>
            AsyncOperation<BluetoothLEDevice>.Run(() =>
                SimulatedBluetoothDevice.All()
                    .Where(d => d.IsLowEnergy && string.Equals(d.EndpointId, deviceId, StringComparison.OrdinalIgnoreCase))
                    .Select(d => new BluetoothLEDevice(d))
                    .FirstOrDefault());

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid) =>
            GetGattServicesForUuidAsync(serviceUuid, BluetoothCacheMode.Cached);

        public IAsyncOperation<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid, BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattDeviceServicesResult>.Run(() =>
                new GattDeviceServicesResult(
                    GattCommunicationStatus.Success,
                    services.Where(s => s.Uuid == serviceUuid).ToList()));

        /// <summary>
        /// The services handed out stay usable, as on Windows.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
