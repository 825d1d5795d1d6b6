// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattServiceUuids and
// GattCharacteristicUuids (Windows Runtime): the assigned numbers that callers use.
using System;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public static class GattServiceUuids
    {
        public static Guid DeviceInformation { get; } = new Guid("0000180a-0000-1000-8000-00805f9b34fb");
    }

    public static class GattCharacteristicUuids
    {
        public static Guid PnpId { get; } = new Guid("00002a50-0000-1000-8000-00805f9b34fb");

        public static Guid SoftwareRevisionString { get; } = new Guid("00002a28-0000-1000-8000-00805f9b34fb");
    }
}
