/*
 * Declares the overloads that create a firmware updater, each returning its outcome as a
 * FirmwareUpdaterCreationResult. Overloads differ by target kind (an IDevice, an
 * IRecoverableDevice, or an IOtaDevice updated over the air) and by whether they take a forced
 * protocol id or an allowNoDockedHeadset flag.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFirmwareUpdaterFactory
    {
		Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId forcedProtocolId);
		/// <summary>
		/// Over-the-air variant that also names a USB-to-wireless adapter device, which the
		/// overload on the next line omits.
		/// </summary>
		Task<FirmwareUpdaterCreationResult> GetOverTheAirFirmwareUpdaterAsync(IDevice usbToWirelessAdapterDevice, string firmwareFilename, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId);
        Task<FirmwareUpdaterCreationResult> GetOverTheAirFirmwareUpdaterAsync(string firmwareFilename, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId);
        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IRecoverableDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId forcedProtocolId);
        /// <summary>
        /// Takes an action in place of a protocol id, named dfuModeAction.
        /// </summary>
        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename, System.Action dfuModeAction);
        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId forcedProtocolId, bool allowNoDockedHeadset);
        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(IRecoverableDevice targetDevice, string firmwareFilename, FirmwareUpdateProtocolId forcedProtocolId, bool allowNoDockedHeadset);
    }
}
