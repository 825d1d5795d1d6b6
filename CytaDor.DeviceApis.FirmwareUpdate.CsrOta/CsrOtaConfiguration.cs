using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    /// <summary>
    /// OTA FW update-specific additional configuration
    /// </summary>
    public class CsrOtaConfiguration
    {
        /// <summary>
        /// Instance for awaiting device reboot
        /// </summary>
        public DeviceRebootAwaiter RebootAwaiter { get; }

        /// <summary>
        /// Whether extended chunk numbers are enabled
        /// </summary>
        public bool ExtendedChunkNumbers { get; }

        /// <summary>
        /// Whether downloading of split images (RAM + RO during download and RW after reboot) is enabled
        /// </summary>
        public bool SplitImage { get; }

        /// <summary>
        /// Construct an <see cref="CsrOtaConfiguration"/> instance with the given parameters
        /// </summary>
        /// <param name="rebootAwaiter">the reboot awaiter</param>
        /// <param name="protocolId">the firmware update protocol ID</param>
        public CsrOtaConfiguration(DeviceRebootAwaiter rebootAwaiter, FirmwareUpdateProtocolId protocolId)
        {
            // A reboot awaiter is required because split-image updates reboot the device between
            // the two images and must wait for it to come back.
            RebootAwaiter = rebootAwaiter ?? throw new ArgumentNullException(nameof(rebootAwaiter));
            // Only the split-image protocol splits the download into RAM + RO before the reboot
            // and RW after it.
            SplitImage = protocolId == FirmwareUpdateProtocolId.CsrOtaSplitImages;
            // Extended chunk numbers are on for both CSR OTA variants and off for any other
            // protocol ID.
            ExtendedChunkNumbers = protocolId == FirmwareUpdateProtocolId.CsrOta || protocolId == FirmwareUpdateProtocolId.CsrOtaSplitImages;
        }
    }
}
