/*
 * Declares asynchronous support checks for a firmware update protocol, for a directly attached
 * device or an over-the-air target behind an adapter device.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public interface IFirmwareUpdateProtocolResolver
    {
        Task AssertProtocolIsSupportedAsync(IDevice device, FirmwareUpdateProtocolId protocolId);

        Task AssertOtaProtocolIsSupportedAsync(IDevice usbToWirelessAdapterDevice, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId);
    }
}
