using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Thin wrappers over IGnpDevice that turn firmware-update commands into GNP reads, writes and
    /// events, and decode the raw replies into typed values.
    /// </summary>
    public static partial class IGnpDeviceExtensions
    {
        /// <summary>
        /// Send a read request to the device
        /// </summary>
        /// <param name="gnpDevice"></param>
        /// <param name="address">The GNP target address to read from</param>
        /// <param name="subcommand">The GNP subcommand</param>
        /// <exception cref="TimeoutException">is thrown if the device does not reply within the specified timeout</exception>
        /// <exception cref="GnpReturnException">is thrown if the device responds with an error code</exception>
        /// <exception cref="IOException">is thrown if the communication error could not recover</exception>
        /// <exception cref="DeviceDisconnectedException">is thrown if the device is disconnected</exception>
        public static Task<PacketData> ReadAsync(this IGnpDevice gnpDevice, Address address, Subcommand subcommand) =>
            gnpDevice.ReadAsync(address, subcommand, PacketData.Empty);

        /// <summary>
        /// A zero TimeSpan is passed as the timeout; how the device treats zero is decided by the
        /// IGnpDevice implementation.
        /// </summary>
        public static Task<PacketData> ReadAsync(this IGnpDevice gnpDevice, Address targetGnpAddress, Subcommand command, PacketData data) =>
            gnpDevice.ReadAsync(targetGnpAddress, command, data, TimeSpan.Zero);

        /// <summary>
        /// With no address given, commands go to the device's PrimaryGnpAddress.
        /// </summary>
        public static Task WriteAsync(this IGnpDevice gnpDevice, Subcommand command) =>
            gnpDevice.WriteAsync(gnpDevice.PrimaryGnpAddress, command, PacketData.Empty);

        public static Task WriteAsync(this IGnpDevice gnpDevice, Address targetGnpAddress, Subcommand command) =>
            gnpDevice.WriteAsync(targetGnpAddress, command, PacketData.Empty);

        public static Task WriteAsync(this IGnpDevice gnpDevice, Address targetGnpAddress, Subcommand command, PacketData data) =>
            gnpDevice.WriteAsync(targetGnpAddress, command, data, TimeSpan.Zero);

        public static Task SendEventAsync(this IGnpDevice gnpDevice, Subcommand command) =>
            gnpDevice.SendEventAsync(gnpDevice.PrimaryGnpAddress, command, PacketData.Empty);


        /// <summary>
        /// Get DFU Product ID for the device
        /// </summary>
        /// <param name="device"></param>
        /// <returns>DFU Product ID</returns>
        public static Task<ProductId> GetDfuPidAsync(this IGnpDevice device) =>
            device.GetDfuPidAsync(device.PrimaryGnpAddress);

        public static async Task<ProductId> GetDfuPidAsync(this IGnpDevice device, Address address)
        {
            // The reply is read as a little-endian 16-bit value: low byte first, so bytes 0x34,
            // 0x12 give 0x34 + 256 * 0x12 = 0x1234. A reply shorter than two bytes fails on the
            // index.
            var reply = await device.ReadAsync(address, IDENTSubcommand.DFU_PID);
            return new ProductId(reply[0] + 256 * reply[1]);
        }

        /// <summary>
        /// Get FW update protocols that this device support.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address for the device.</param>
        /// <returns>Array of supported FW update protocols.</returns>
        public static async Task<FirmwareUpdateProtocolId[]> GetFirmwareUpdateProtocolsAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, IDENTSubcommand.FWU_PROTOCOL);

            // Each reply byte is one protocol id, in the order the device sends them; an empty
            // reply gives an empty array.
            return data.Select(id => (FirmwareUpdateProtocolId)id).ToArray();
        }

        /// <summary>
        /// Get FW update protocol that this device support according to the requested list.
        /// Note that this method will not work if DFU is already started, but GNP is still active.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address for device</param>
        /// <param name="requestedProtocols">List of FW update protocols that are supported.</param>
        /// <returns></returns>
        public static async Task<Option<FirmwareUpdateProtocolId>> GetSupportedFirmwareUpdateProtocolAsync(this IGnpDevice device, Address address, params FirmwareUpdateProtocolId[] requestedProtocols)
        {
            var protocolsSupported = await device.GetFirmwareUpdateProtocolsAsync(address);

            // The device's own order decides the result: the first id it reports that is also
            // requested wins, whatever order the requested list has.
            foreach (var id in protocolsSupported)
            {
                if (requestedProtocols.Contains(id))
                {
                    return Option.Some(id);
                }
            }
            
            // Returned when nothing matches, and also when no protocols are requested, since an
            // empty list contains nothing.
            return Option.None<FirmwareUpdateProtocolId>();
        }

        /// <summary>
        /// Returns the device name saved in GNP
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Name</returns>
        public static Task<string> GetGnpNameAsync(this IGnpDevice device) =>
            device.GetGnpNameAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Returns the device name saved in GNP
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>Name</returns>
        public static async Task<string> GetGnpNameAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, IDENTSubcommand.NAME);

            // The name is decoded as UTF-8, unlike the version strings, which are decoded as
            // ASCII.
            return Utf8String.From(data).Value;
        }

        /// <summary>
        /// Determine if the device is busy executing a command or is ready to accept new commands
        /// </summary>
        /// <param name="device"></param>
        /// <returns>True if the device is busy and not accepting new commands.</returns>
        public static Task<bool> IsBusyAsync(this IGnpDevice device) =>
            device.IsBusyAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Determine if the device is busy executing a command or is ready to accept new commands
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>True if the device is busy and not accepting new commands.</returns>
        public static async Task<bool> IsBusyAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, STATUSSubcommand.USB_STATE);
            // Only bit 2 of the first state byte signals busy; for example 0x04 or 0x05 is busy,
            // 0x03 is not.
            return (data[0] & (1 << 2)) != 0;
        }

        /// <summary>
        /// Returns the product ID used in USB
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Product ID</returns>
        public static Task<ProductId> GetProductIdAsync(this IGnpDevice device) =>
            device.GetProductIdAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Returns the product ID used in USB
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>Product ID</returns>
        public static async Task<ProductId> GetProductIdAsync(this IGnpDevice device, Address address)
        {
            var reply = await device.ReadAsync(address, IDENTSubcommand.PID);
            // Same low-byte-first layout as the DFU product id.
            return new ProductId(reply[0] + 256 * reply[1]);
        }

        /// <summary>
        /// Returns the device application FW version number
        /// </summary>
        /// <param name="device"></param>
        /// <returns>FW version</returns>
        public static Task<FirmwareVersion> GetFirmwareVersionAsync(this IGnpDevice device) =>
            device.GetFirmwareVersionAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Returns the device application FW version number
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>FW version</returns>
        public static async Task<FirmwareVersion> GetFirmwareVersionAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, IDENTSubcommand.VERSION);
            // The version arrives as an ASCII string and is parsed, so text that
            // FirmwareVersion.Parse rejects ends up as that method's failure.
            return FirmwareVersion.Parse(AsciiString.From(data).Value);
        }

        /// <summary>
        /// Returns the device tunes pack FW version number
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>Tune pack FW version</returns>
        public static async Task<FirmwareVersion> GetTunesPackVersionAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, IDENTSubcommand.TUNES_PACK_VERSION);
            return FirmwareVersion.Parse(AsciiString.From(data).Value);
        }

        /// <summary>
        /// Version requirements defined by the device
        /// </summary>
        /// <param name="device"></param>
        /// <returns>Version requirement object with 2 integer implementations</returns>
        public static Task<VersionRequirement> GetVersionRequirementAsync(this IGnpDevice device) =>
            device.GetVersionRequirementAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Version requirements defined by the device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>Version requirement object with 2 integer implementations</returns>
        public static async Task<VersionRequirement> GetVersionRequirementAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, IDENTSubcommand.VERSION_REQ);

            // The first byte is the hardware version and the second the configuration version;
            // each is a single byte, so both lie in 0 to 255.
            var hardwareVersion = data[0];
            var configurationVersion = data[1];

            return new VersionRequirement(hardwareVersion, configurationVersion);
        }

        public static Task<bool> IsCameraBusyAsync(this IGnpDevice device) =>
            device.IsCameraBusyAsync(device.PrimaryGnpAddress);

        public static async Task<bool> IsCameraBusyAsync(this IGnpDevice device, Address address)
        {
            const int cameraStatusCodeIndex = 0;

            var data = await device.ReadAsync(address, VIDEOSubcommand.CAMERA_STATUS);
            var cameraStatus = data[cameraStatusCodeIndex];
            // Only a defined status other than Off counts as busy, so an unknown status byte is
            // treated as not busy.
            return Enum.IsDefined(typeof(CameraStatus), cameraStatus) && cameraStatus != (byte) CameraStatus.Off;
        }

        /// <summary>
        /// These values mirror the status byte of the camera-status reply; the byte is compared
        /// against them.
        /// </summary>
        private enum CameraStatus : byte
        {
            Off = 0,
            VideoStreaming = 1,
            AudioStreaming = 2,
            VideoAndAudioStreaming = 3,
        }

        /// <summary>
        /// Used to select which partition to use for a future reboot caused by the command, STOP_EXECUTION
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data">PacketData 0x00 = A partition, 0x01 = B partition</param>
        /// <returns></returns>
        public static Task SelectPartitionAsync(this IGnpDevice device, PacketData data) =>
            device.SelectPartitionAsync(device.PrimaryGnpAddress, data);

        /// <summary>
        /// Used to select which partition to use for a future reboot caused by the command, STOP_EXECUTION
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <param name="data">PacketData 0x00 = A partition, 0x01 = B partition</param>
        public static Task SelectPartitionAsync(this IGnpDevice device, Address address, PacketData data)
            => device.WriteAsync(address, FWUSubcommand.BC_OTA_SELECT_PARTITION, data);

        /// <summary>
        /// Returns the version (firmware + language id) of the current software image
        /// </summary>
        /// <param name="device"></param>
        /// <returns>The version (firmware + language id) of the current software image</returns>
        public static Task<SoftwareVersion> ReadSoftwareVersionAsync(this IGnpDevice device) =>
            device.ReadSoftwareVersionAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Returns the version (firmware + language id) of the current software image
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns>The version (firmware + language id) of the current software image</returns>
        public static async Task<SoftwareVersion> ReadSoftwareVersionAsync(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, FWUSubcommand.BC_OTA_SOFTWARE_VERSION);
            // Short replies are allowed: with fewer than 3 bytes the version falls back to 0.0.0.
            var firmwareVersion = data.Length >= 3 ? new FirmwareVersion(data[0], data[1], data[2]) : new FirmwareVersion(0, 0, 0);
            // The language id is optional: bytes 3 and 4 hold it low byte first, for example 0x09,
            // 0x04 gives 0x0409, and it is 0 when the reply has fewer than 5 bytes.
            var languageId = data.Length >= 5 ? new DeviceApis.FwBuildVectorReader.LanguageId(data[3] + 256 * data[4]) : new DeviceApis.FwBuildVectorReader.LanguageId(0);
            return new SoftwareVersion(firmwareVersion, languageId);
        }

        /// <summary>
        /// Signals start of flashing a new firmware.
        /// Note: Must be preceeded by commands; SendStartUpgrade
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static Task StartOtaUpdateAsync(this IGnpDevice device) =>
            device.StartOtaUpdateAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Signals start of flashing a new firmware.
        /// Note: Must be preceeded by commands; SendStartUpgrade
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns></returns>
        public static Task StartOtaUpdateAsync(this IGnpDevice device, Address address) =>
            device.WriteAsync(address, FWUSubcommand.BC_OTA_START);

        /// <summary>
        /// Send CRC computed by host of entire file to headset
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data">Crc result must fit into 64 bit value</param>
        /// <returns></returns>
        public static Task SendCrcAsync(this IGnpDevice device, PacketData data) =>
            device.SendCrcAsync(device.PrimaryGnpAddress, data);

        /// <summary>
        /// Send CRC computed by host of entire file to headset
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <param name="data">Crc result must fit into 64 bit value</param>
        /// <returns></returns>
        public static Task SendCrcAsync(this IGnpDevice device, Address address, PacketData data)
            => device.WriteAsync(address, FWUSubcommand.BC_OTA_WRITE_CRC, data);

        /// <summary>
        /// Send a chunk of a firmware.
        /// Note: Must be preceeded by commands; StartOtaUpdateAsync, GetReadyStatus
        /// </summary>
        /// <param name="device"></param>
        /// <param name="data">Firmware chunk</param>
        /// <returns>Must not exceed 512 bytes in total</returns>
        public static Task SendFileChunkAsync(this IGnpDevice device, PacketData data) =>
            device.SendFileChunkAsync(device.PrimaryGnpAddress, data);

        /// <summary>
        /// Send a chunk of a firmware.
        /// Note: Must be preceeded by commands; StartOtaUpdateAsync, GetReadyStatus
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <param name="data">Firmware chunk</param>
        /// <returns>Must not exceed 512 bytes in total</returns>
        public static Task SendFileChunkAsync(this IGnpDevice device, Address address, PacketData data)
            => device.SendEventAsync(address, FWUSubcommand.BC_OTA_WRITE_BLOCK, data);

        /// <summary>
        /// Send the updated software/firmware version to be written to nvm
        /// </summary>
        /// <param name="device"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Task SendSoftwareVersionAsync(this IGnpDevice device, SoftwareVersion version) =>
            device.SendSoftwareVersionAsync(device.PrimaryGnpAddress, version);

        /// <summary>
        /// Send the updated software/firmware version to be written to nvm
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static Task SendSoftwareVersionAsync(this IGnpDevice device, Address address, SoftwareVersion version)
        {
            const int baseArrayLength = 3;
            const int arrayLengthIncludeLanguageId = 5;

            // When a language id is present the buffer grows to 5 bytes, matching the layout that
            // ReadSoftwareVersionAsync decodes.
            var nvmData = version.LanguageId != null ? new byte[arrayLengthIncludeLanguageId] : new byte[baseArrayLength];

            // Each version part is cast to a byte, so any part above 255 keeps only its low 8
            // bits.
            nvmData[0] = (byte) version.FirmwareVersion.Major;
            nvmData[1] = (byte) version.FirmwareVersion.Minor;
            nvmData[2] = (byte) version.FirmwareVersion.Patch;

            if (nvmData.Length >= arrayLengthIncludeLanguageId)
            {
                // The language id is written low byte first, for example 0x0409 becomes 0x09,
                // 0x04; only the low 16 bits survive.
                nvmData[3] = (byte) (version.LanguageId.Value % 256);
                nvmData[4] = (byte) (version.LanguageId.Value / 256);
            }
            return device.WriteAsync(address, FWUSubcommand.BC_OTA_SOFTWARE_VERSION, new Raw(nvmData));
        }

        /// <summary>
        /// Start a firmware update from the SQIF 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static Task SendStartFlashingAsync(this IGnpDevice device) =>
            device.SendStartFlashingAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Start a firmware update from the SQIF 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns></returns>
        public static Task SendStartFlashingAsync(this IGnpDevice device, Address address) =>
            device.WriteAsync(address, FWUSubcommand.BC_OTA_DFU_FROM_SQIF);

        /// <summary>
        /// Start preparing for a inactive partition update.
        /// Note: This command will cause an over-the-air headset disconnect
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static Task SendStartUpgradeAsync(this IGnpDevice device) =>
            device.SendStartUpgradeAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Start preparing for a inactive partition update.
        /// Note: This command will cause an over-the-air headset disconnect
        /// </summary>
        /// <param name="device"></param>
        /// <param name="address">Target address</param>
        /// <returns></returns>
        public static Task SendStartUpgradeAsync(this IGnpDevice device, Address address)
        {
            // The single payload byte 2 selects the update mode sent with
            // FIRMWARE_UPDATE_FROM_FILE.
            var data = new Raw(new byte[] { 2 });
            return device.WriteAsync(address, DFUSubcommand.FIRMWARE_UPDATE_FROM_FILE, data);
        }

        public static Task<bool> GetConfigModePermission(this IGnpDevice device) =>
            device.GetConfigModePermission(device.PrimaryGnpAddress);

        public static async Task<bool> GetConfigModePermission(this IGnpDevice device, Address address)
        {
            var data = await device.ReadAsync(address, DEVICESubcommand.GET_CONFIG_MODE_PERMISSION);
            // Only a first byte of exactly 1 grants permission; any other value counts as denied.
            return data[0] == 1;
        }

        public static Task EndConfigMode(this IGnpDevice device) =>
            device.EndConfigMode(device.PrimaryGnpAddress);

        public static async Task EndConfigMode(this IGnpDevice device, Address address)
        {
            await device.WriteAsync(address, DEVICESubcommand.END_CONFIG_MODE);
        }

        public static Task<bool> RebootAsync(this IGnpDevice device) =>
            device.RebootAsync(device.PrimaryGnpAddress);

        /// <summary>
        /// Restarts the device by ending config mode, and only when the device grants config-mode
        /// permission. Returns false without sending anything when permission is denied.
        /// </summary>
        public static async Task<bool> RebootAsync(this IGnpDevice device, Address address)
        {
            if (await device.GetConfigModePermission(address))
            {
                await device.EndConfigMode(address);
                return true;
            }

            return false;
        }

        public static Task SendAttachEventAsync(this IGnpDevice device) =>
            device.SendAttachEventAsync(device.PrimaryGnpAddress);

        public static Task SendAttachEventAsync(this IGnpDevice device, Address address)
        {
            // The fixed two-byte payload 5, 0 is sent as is with the attach event.
            var data = new Raw(new byte[] { 5, 0 });
            return device.SendEventAsync(address, DEVICESubcommand.ATTACH_EVENT, data);
        }
    }
}
