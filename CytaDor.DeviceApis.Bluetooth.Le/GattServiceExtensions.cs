/*
 * Adds token-free helpers to IGattService. The characteristic lookup and the open call forward
 * with CancellationToken.None, and GetCharacteristicAsync builds on that lookup when the
 * characteristic must be present.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public static class GattServiceExtensions
    {
        public static Task<Option<IGattCharacteristic>> FindCharacteristicAsync(this IGattService service, GattCharacteristicId characteristicId)
        {
            return service.FindCharacteristicAsync(characteristicId, System.Threading.CancellationToken.None);
        }

        public static async Task<IGattCharacteristic> GetCharacteristicAsync(this IGattService service, GattCharacteristicId characteristicId)
        {
            // Awaits the optional lookup and passes SomeOrThrow a lambda that throws a
            // KeyNotFoundException naming characteristicId.
            return (await service.FindCharacteristicAsync(characteristicId))
                .SomeOrThrow(() => throw new System.Collections.Generic.KeyNotFoundException(string.Format("A characteristic with ID {0} does not exist in the service.", characteristicId)));
        }

        public static Task OpenSharedAsync(this IGattService service)
        {
            return service.OpenSharedAsync(System.Threading.CancellationToken.None);
        }
    }
}
