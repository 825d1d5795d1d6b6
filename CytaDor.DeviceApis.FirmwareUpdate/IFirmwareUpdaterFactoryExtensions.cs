/*
 * Convenience overloads for IFirmwareUpdaterFactory that fill in the protocol id argument from the
 * device's own FirmwareUpdateProtocolId, so callers pass just the device and the firmware file.
 * There are overloads for IDevice and IRecoverableDevice, with or without allowNoDockedHeadset. A
 * further over-the-air form takes the USB-to-wireless adapter and a separate target device.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public static class IFirmwareUpdaterFactoryExtensions
    {
        public static Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(this IFirmwareUpdaterFactory factory, IDevice targetDevice, string firmwareFilename)
        {
            return factory.GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId);
        }

        /// <summary>
        /// The adapter is passed to the factory, but the protocol id is read from targetDevice, not
        /// from the adapter.
        /// </summary>
        public static Task<FirmwareUpdaterCreationResult> GetOverTheAirFirmwareUpdaterAsync(this IFirmwareUpdaterFactory factory, IDevice usbToWirelessAdapterDevice, string firmwareFilename, IOtaDevice targetDevice)
        {
            return factory.GetOverTheAirFirmwareUpdaterAsync(usbToWirelessAdapterDevice, firmwareFilename, targetDevice, targetDevice.FirmwareUpdateProtocolId);
        }

        public static Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(this IFirmwareUpdaterFactory factory, IRecoverableDevice targetDevice, string firmwareFilename)
        {
            return factory.GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId);
        }

        public static Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(this IFirmwareUpdaterFactory factory, IDevice targetDevice, string firmwareFilename, bool allowNoDockedHeadset)
        {
            return factory.GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId, allowNoDockedHeadset);
        }

        public static Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(this IFirmwareUpdaterFactory factory, IRecoverableDevice targetDevice, string firmwareFilename, bool allowNoDockedHeadset)
        {
            return factory.GetFirmwareUpdaterAsync(targetDevice, firmwareFilename, targetDevice.FirmwareUpdateProtocolId, allowNoDockedHeadset);
        }
    }
}
