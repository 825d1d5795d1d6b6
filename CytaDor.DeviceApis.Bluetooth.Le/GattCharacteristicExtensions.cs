/*
 * Gives IGattCharacteristic token-free subscribe, write and read overloads that forward to the
 * interface methods with CancellationToken.None, so calls made through them cannot be cancelled.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public static class GattCharacteristicExtensions
    {
        public static Task SubscribeAsync(this IGattCharacteristic characteristic)
        {
            return characteristic.SubscribeAsync(System.Threading.CancellationToken.None);
        }

        public static Task WriteAsync(this IGattCharacteristic characteristic, byte[] data)
        {
            return characteristic.WriteAsync(data, System.Threading.CancellationToken.None);
        }

        public static Task<byte[]> ReadAsync(this IGattCharacteristic characteristic)
        {
            return characteristic.ReadAsync(System.Threading.CancellationToken.None);
        }
    }
}
