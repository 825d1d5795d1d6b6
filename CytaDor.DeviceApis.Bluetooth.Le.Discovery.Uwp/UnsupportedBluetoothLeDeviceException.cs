using System;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    /// <summary>
    /// The device answers over Bluetooth LE but is of a kind that cannot be used that way.
    /// </summary>
    public class UnsupportedBluetoothLeDeviceException : Exception
    {
        public UnsupportedBluetoothLeDeviceException(string message) : base(message)
        {
        }
    }
}
