/*
 * Reads one characteristic value of a GATT service from the device itself, and reports a failed
 * status or a missing characteristic as None, so callers only check whether a value arrived.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    internal static class GattDeviceServiceExtensions
    {
        /// <summary>
        /// Reads the characteristic from the device itself; None when the service has no such
        /// characteristic or the read fails.
        /// </summary>
        public static async Task<Option<IBuffer>> GetCharacteristicValue(this GattDeviceService service, Guid characteristicUuid)
        {
            // Uncached sends both the lookup and the read to the device rather than to the Windows
            // attribute cache.
            var characteristics = await service.GetCharacteristicsForUuidAsync(characteristicUuid, BluetoothCacheMode.Uncached);
            // A failed lookup and an empty result both leave the characteristic null; of several
            // matches the first is read.
            var characteristic = characteristics.Status == GattCommunicationStatus.Success
                ? characteristics.Characteristics.FirstOrDefault()
                : null;
            if (characteristic == null)
            {
                return Option.None<IBuffer>();
            }

            var result = await characteristic.ReadValueAsync(BluetoothCacheMode.Uncached);
            return result.Status == GattCommunicationStatus.Success
                ? Option.From(result.Value)
                : Option.None<IBuffer>();
        }
    }
}
