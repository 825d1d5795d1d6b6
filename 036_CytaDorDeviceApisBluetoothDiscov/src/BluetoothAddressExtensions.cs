using System.Linq;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    /// <summary>
    /// Conversions for BluetoothAddress values.
    /// </summary>
    public static class BluetoothAddressExtensions
    {
        /// <summary>
        /// Prepends two zero bytes to the address bytes and reads the first eight bytes as one
        /// ulong in machine byte order.
        /// </summary>
        public static ulong ToUlong(this BluetoothAddress address) =>
            System.BitConverter.ToUInt64(Enumerable.Repeat((byte)0, 2).Concat(address.Bytes).ToArray(), 0);
    }
}
