/*
 * Declares asynchronous creation of precondition checkers for USB and over-the-air updates. USB
 * overloads take the device and optionally a protocol id and an allowNoDockedHeadset flag. OTA
 * overloads take the OTA device together with a protocol id, an additional IDevice, or both.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IProtocolPreconditionCheckerFactory
    {
        Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device);
        Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device, bool allowNoDockedHeadset);
        Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device, FirmwareUpdateProtocolId protocolId);
        Task<IProtocolPreconditionChecker> CreateUsbPreconditionCheckerAsync(IDevice device, FirmwareUpdateProtocolId protocolId, bool allowNoDockedHeadset);
        Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IOtaDevice otaDevice, FirmwareUpdateProtocolId protocolId);
        Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IDevice device, IOtaDevice otaDevice);
        Task<IProtocolPreconditionChecker> CreateOtaPreconditionCheckerAsync(IDevice device, IOtaDevice otaDevice, FirmwareUpdateProtocolId protocolId);
    }
}
