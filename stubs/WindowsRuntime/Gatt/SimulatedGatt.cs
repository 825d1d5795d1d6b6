// Part of the Windows Runtime stand-in: the GATT table of a simulated Bluetooth LE headset.
using System;
using System.Collections.Generic;
using System.Text;
using Windows.Simulation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    internal static class SimulatedGatt
    {
        /// <summary>
        /// The service and characteristic that carry the GN protocol.
        /// </summary>
        public static readonly Guid GnProtocolService = new Guid("0000feff-0000-1000-8000-00805f9b34fb");
        public static readonly Guid GnProtocolCharacteristic = new Guid("8b5b80c0-ac6d-11e4-baef-0002a5d5c51b");

        /// <summary>
        /// The PnP ID's vendor id source: the vendor id is a USB one.
        /// </summary>
        private const byte UsbVendorIdSource = 0x02;

        /// <summary>
        /// Device Information (vendor, product and firmware) and, where the headset speaks it, the
        /// GN protocol service.
        /// </summary>
        public static IReadOnlyList<GattDeviceService> Services(SimulatedBluetoothDevice device)
        {
            var headset = device.Device;
            var pnpId = new byte[]
            {
                UsbVendorIdSource,
                (byte)headset.VendorId, (byte)(headset.VendorId >> 8),
                (byte)headset.ProductId, (byte)(headset.ProductId >> 8),
                0x00, 0x01,
            };
            var services = new List<GattDeviceService>
            {
                new GattDeviceService(GattServiceUuids.DeviceInformation, new[]
                {
                    new GattCharacteristic(GattCharacteristicUuids.PnpId, GattCharacteristicProperties.Read, pnpId),
                    new GattCharacteristic(GattCharacteristicUuids.SoftwareRevisionString, GattCharacteristicProperties.Read,
                        Encoding.ASCII.GetBytes(headset.FirmwareVersion)),
                }),
            };

            if (headset.SupportsGnProtocol)
            {
                // Seam: the GN protocol packets written here and the headset's answers travel to and
                // from the simulator through an IGattCharacteristicPeer given to this
                // characteristic; until one is given, writes stay in memory.
                services.Add(new GattDeviceService(GnProtocolService, new[]
                {
                    new GattCharacteristic(
                        GnProtocolCharacteristic,
                        GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write | GattCharacteristicProperties.Notify,
                        null),
                }));
            }

            return services;
        }
    }
}
