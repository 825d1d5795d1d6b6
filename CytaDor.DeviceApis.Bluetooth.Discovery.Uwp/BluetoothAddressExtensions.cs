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
        /// ulong in big-endian byte order.
        /// </summary>
        public static ulong ToUlong(this BluetoothAddress address)
        {
            var bytes = Enumerable.Repeat((byte)0, 2).Concat(address.Bytes).ToArray();
            if (System.BitConverter.IsLittleEndian)
            {
                System.Array.Reverse(bytes);
            }
            return System.BitConverter.ToUInt64(bytes, 0);
        }
    }
}
