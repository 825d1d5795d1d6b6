using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public static partial class IGnpDeviceExtensions
    {
        /// <summary>
        /// The protocols that update a device over the air; a device reports one of them for a
        /// target it can reach that way.
        /// </summary>
        private static readonly FirmwareUpdateProtocolId[] OverTheAirProtocols =
        {
            FirmwareUpdateProtocolId.CSR_OTA,
            FirmwareUpdateProtocolId.SITEL_HID_OTA,
            FirmwareUpdateProtocolId.CSR_OTA_EXT_CHUNK_NUMBERS,
            FirmwareUpdateProtocolId.CSR_OTA_SPLIT_IMAGE
        };

        /// <summary>
        /// Asks the device, at the target's GNP address, for the over-the-air protocol that updates
        /// the target. The device may be an adapter or the target itself. Gives none when the
        /// device reports no over-the-air protocol for that address; a NACK reaches the caller.
        /// </summary>
        /// <param name="device">The device that carries the update.</param>
        /// <param name="otaDevice">The device to be updated over the air.</param>
        public static Task<Option<FirmwareUpdateProtocolId>> GetSupportedFirmwareUpdateProtocolsOverTheAirAsync(this IGnpDevice device, IOtaDevice otaDevice) =>
            device.GetSupportedFirmwareUpdateProtocolAsync(otaDevice.PrimaryGnpAddress, OverTheAirProtocols);
    }
}
