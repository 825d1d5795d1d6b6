using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Classic;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic
{
    /// <summary>
    /// Both methods open the device's raw connection and return it wrapped in a
    /// LanvaRenOverBluetooth adapter.
    /// </summary>
    public static class BluetoothDeviceExtensions
    {
        public static IGnProtocol OpenGnpConnection(this BluetoothDevice device)
        {
            return new LanvaRenOverBluetooth(device.OpenConnection());
        }

        /// <summary>
        /// Nothing is wrapped until the device connection has been opened; if opening fails or
        /// throws, no adapter is created.
        /// </summary>
        public static async Task<IGnProtocol> OpenGnpConnectionAsync(this BluetoothDevice device)
        {
            return new LanvaRenOverBluetooth(await device.OpenConnectionAsync());
        }

    }
}
