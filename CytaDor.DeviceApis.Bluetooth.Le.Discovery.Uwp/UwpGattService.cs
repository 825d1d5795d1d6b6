using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    /// <summary>
    /// A GATT service of a Windows Bluetooth LE device; disposing it closes the service.
    /// </summary>
    internal sealed class UwpGattService : IGattService
    {
        private readonly ILogger logger;
        private readonly GattDeviceService service;

        public UwpGattService(ILogger logger, GattServiceId id, GattDeviceService service)
        {
            this.logger = logger;
            this.service = service;
            Id = id;
        }

        public GattServiceId Id { get; }

        public async Task<Option<IGattCharacteristic>> FindCharacteristicAsync(GattCharacteristicId characteristicId, CancellationToken cancellationToken)
        {
            var result = await service.GetCharacteristicsForUuidAsync(characteristicId.Value, BluetoothCacheMode.Uncached)
                .AsTask(cancellationToken);

            // A failed query and a missing characteristic both give None; of several matches the
            // first is used.
            if (result.Status != GattCommunicationStatus.Success || result.Characteristics.Count == 0)
            {
                return Option.None<IGattCharacteristic>();
            }

            return Option.Some((IGattCharacteristic)new UwpGattCharacteristic(logger, characteristicId, result.Characteristics[0]));
        }

        /// <summary>
        /// Opens the service for reading and writing while other clients may use it too.
        /// </summary>
        public async Task OpenSharedAsync(CancellationToken cancellationToken)
        {
            var status = await service.OpenAsync(GattSharingMode.SharedReadAndWrite).AsTask(cancellationToken);
            if (status != GattOpenStatus.Success && status != GattOpenStatus.AlreadyOpened)
            {
                throw new GattCommunicationException($"The GATT service {Id} could not be opened: {status}");
            }
        }

        public void Dispose()
        {
            service.Dispose();
        }
    }
}
