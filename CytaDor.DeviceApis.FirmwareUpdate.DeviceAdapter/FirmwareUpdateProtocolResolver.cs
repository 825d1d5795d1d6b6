namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
    using CytaDor.DeviceApis.LanvaRen;
    using Microsoft.Extensions.Logging;
    using System.Linq;

    /// <summary>
    /// A specialized resolver that checks whether a device supports a given firmware update protocol.
    /// </summary>
    public class FirmwareUpdateProtocolResolver : IFirmwareUpdateProtocolResolver
    {
        private readonly ILogger logger;

        public FirmwareUpdateProtocolResolver(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns normally when the protocol is supported or when the device cannot report its
        /// protocols and Csr or the device's own protocol is requested; otherwise throws
        /// FirmwareUpdateProtocolException.
        /// </summary>
        public async System.Threading.Tasks.Task AssertProtocolIsSupportedAsync(IDevice device, FirmwareUpdateProtocolId protocolId)
        {
            try
            {
                // Queries the device's primary GNP address; a NACK for an unimplemented command is
                // handled by the catch below rather than treated as a failure.
                var supportedProtocols = await device.GetFirmwareUpdateProtocolsAsync(device.PrimaryGnpAddress);
                if (supportedProtocols.All(p => p != protocolId))
                {
                    // A device that reports only SitelLegacy still passes a Sitel request, so
                    // Sitel updaters also run on legacy Sitel devices.
                    if (!(protocolId == FirmwareUpdateProtocolId.Sitel && supportedProtocols.Contains(FirmwareUpdateProtocolId.SitelLegacy)))
                    {
                        throw new FirmwareUpdateProtocolException(protocolId);
                    }
                }
            }
            catch (GnpNackException e) when (e.Nack == NACKSubcommand.UNKNOWN_CMD ||
                e.Nack == NACKSubcommand.UNKNOWN_SUB_CMD ||
                e.Nack == NACKSubcommand.ILLEGAL_PARAM)
            {
                // The device does not implement the FirmwareUpdateProtocols command.
                // Devices that do not support this command also do not support an alternative firmware update
                // protocol (they are assumed to support only the Csr protocol).
                if (protocolId != FirmwareUpdateProtocolId.Csr && protocolId != device.FirmwareUpdateProtocolId)
                {
                    throw new FirmwareUpdateProtocolException(protocolId);
                }
            }
        }

        /// <summary>
        /// Unlike the wired check, any exception from the adapter propagates, and an OTA device
        /// offers exactly one protocol, which must equal the requested one.
        /// </summary>
        public async System.Threading.Tasks.Task AssertOtaProtocolIsSupportedAsync(IDevice usbToWirelessAdapterDevice, IOtaDevice targetDevice, FirmwareUpdateProtocolId protocolId)
        {
            var protocols = await usbToWirelessAdapterDevice.GetSupportedFirmwareUpdateProtocolsOverTheAirAsync(targetDevice);

            // An empty optional means the adapter cannot update this target over the air at all,
            // which is reported separately from a protocol mismatch.
            if (!protocols.TryGet(out var otaProtocol))
            {
                throw new OtaNotSupportedException();
            }

            if (otaProtocol != protocolId)
            {
                throw new FirmwareUpdateProtocolException(protocolId);
            }
        }
    }
}
