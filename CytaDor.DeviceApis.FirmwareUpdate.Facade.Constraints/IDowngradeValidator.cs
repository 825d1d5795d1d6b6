/*
 * Contract for deciding whether a device may take a given firmware version; DowngradeValidator
 * implements it.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public interface IDowngradeValidator
    {
        Task<bool> IsFirmwareDowngradeAllowedAsync(IGnpDevice device, FirmwareVersion version, ProductId productId);
    }
}
