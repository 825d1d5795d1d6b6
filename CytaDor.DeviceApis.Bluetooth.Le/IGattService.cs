/*
 * Contract for a disposable GATT service that finds its characteristics by ID, returning an
 * Option, and that can be opened through OpenSharedAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public interface IGattService : IDisposable
    {
        GattServiceId Id { get; }

        Task<Option<IGattCharacteristic>> FindCharacteristicAsync(GattCharacteristicId characteristicId, CancellationToken cancellationToken);

        Task OpenSharedAsync(CancellationToken cancellationToken);
    }
}
