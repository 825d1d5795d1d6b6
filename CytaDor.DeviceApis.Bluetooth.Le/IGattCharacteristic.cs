/*
 * Contract for one GATT characteristic, which reads and writes raw bytes and has a subscribe call
 * and a ValueChanged event whose arguments carry a byte array.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public interface IGattCharacteristic
    {
        GattCharacteristicId Id { get; }

        event EventHandler<GattCharacteristicValueChangedEventArgs> ValueChanged;

        Task SubscribeAsync(CancellationToken cancellationToken);

        Task WriteAsync(byte[] data, CancellationToken cancellationToken);

        Task<byte[]> ReadAsync(CancellationToken cancellationToken);
    }
}
