using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Linq;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Address-less overloads use the device's PrimaryGnpAddress. Address overloads send one GNP
    /// read each and decode the reply by a fixed byte layout.
    /// </summary>
    public static class DeviceExtensions
    {
        /// <summary>
        /// Queries the PID of the headset that will be affected by the DFU. This could be a different PID than the
        /// enumerated one if the device is a Madrid.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The DFU PID.</returns>
        public static ProductId GetDfuPid(this IDevice device) => device.GetDfuPid(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries the PID of the headset that will be affected by the DFU. This could be a different PID than the
        /// enumerated one if the device is a Madrid.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query the DFU PID.</param>
        /// <returns>The DFU PID.</returns>
        public static ProductId GetDfuPid(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, IDENTSubcommand.DFU_PID);
            // Little-endian 16-bit value, low byte first. Bytes 0x34, 0x12 give 0x1234. The reply
            // needs at least two bytes.
            var pid = readPacket[0] + 256 * readPacket[1];
            return new ProductId(pid);
        }

        /// <summary>
        /// Queries the firmware update protocols supported by the device.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query its firmware update protocols.</param>
        /// <returns>The firmware update protocols supported by the device.</returns>
        public static FirmwareUpdateProtocolId[] GetFirmwareUpdateProtocols(this IDevice device, Address address)
        {
            // Each reply byte becomes one protocol ID with no check against defined members. An
            // empty reply gives an empty array.
            return device.SendGnpReadPacket(address, IDENTSubcommand.FWU_PROTOCOL).Select(id => (FirmwareUpdateProtocolId)id).ToArray();
        }

        /// <summary>
        /// Returns the first supported protocol that can be found in the device's protocol list and is also included
        /// in the list of supported, requested protocols. If no protocol from the requested ones can be found in the
        /// device's protocol list, no protocol will be returned.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device to query.</param>
        /// <param name="requestedProtocols">The list of requested protocols to check against.</param>
        /// <returns>An option containing the first protocol found in both lists, if possible.</returns>
        public static Option<FirmwareUpdateProtocolId> GetSupportedFirmwareUpdateProtocol(
            this IDevice device, Address address, params FirmwareUpdateProtocolId[] requestedProtocols
        )
        {
            // Results follow the device's list order, not requestedProtocols, so the device's
            // preference wins. If either list is empty, the result is None. A null
            // requestedProtocols throws once the device reports any protocol.
            foreach (var receivedProtocol in device.GetFirmwareUpdateProtocols(address))
            {
                if (requestedProtocols.Contains(receivedProtocol))
                    return Option.Some(receivedProtocol);
            }

            // No overlap is reported as None rather than an exception, so callers must handle the
            // empty option.
            return Option.None<FirmwareUpdateProtocolId>();
        }

        /// <summary>
        /// Queries the name of the connected device.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The name of the device.</returns>
        public static string GetGnpName(this IDevice device) => device.GetGnpName(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries the name of the device at the given <paramref name="address"/>.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query the name.</param>
        /// <returns>The name of the device.</returns>
        public static string GetGnpName(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, IDENTSubcommand.NAME);
            // The name is decoded as UTF-8 and ends at the first null byte.
            var stringData = Utf8String.From(readPacket, StringProperties.NullTerminated);
            return stringData.Value;
        }

        /// <summary>
        /// Checks if the device is currently busy. This may indicate that a firmware update or another operation is running.
        /// </summary>
        /// <param name="device">The device on which to execute this check.</param>
        /// <returns>A <see cref="bool"/> indicating whether or not the device is currently busy.</returns>
        public static bool IsBusy(this IDevice device) => device.IsBusy(device.PrimaryGnpAddress);

        /// <summary>
        /// Checks if the device at <paramref name="address"/> is currently busy. This may indicate that a firmware update or another operation is running.
        /// </summary>
        /// <param name="device">The device on which to execute this check.</param>
        /// <param name="address">The address of the device which to check.</param>
        /// <returns>A <see cref="bool"/> indicating whether or not the device is currently busy.</returns>
        public static bool IsBusy(this IDevice device, Address address)
        {
            var usbState = device.SendGnpReadPacket(address, STATUSSubcommand.USB_STATE);
            // Only bit 2 (mask 4) of the first USB_STATE byte marks busy; other bits are ignored.
            // 0x05 is busy, 0x03 is not.
            return (usbState[0] & 4) != 0;
        }

        /// <summary>
        /// Queries the PID of the connected device.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The PID of the device.</returns>
        public static ProductId GetProductId(this IDevice device) => device.GetProductId(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries the PID of the device at <paramref name="address"/>.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device on which the query should be performed.</param>
        /// <returns>The PID of the device at <paramref name="address"/>.</returns>
        public static ProductId GetProductId(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, IDENTSubcommand.PID);
            // Same little-endian decoding as GetDfuPid. Bytes 0x34, 0x12 give PID 0x1234.
            var pid = readPacket[0] + 256 * readPacket[1];
            return new ProductId(pid);
        }

        /// <summary>
        /// Queries the firmware running on the given device.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The firmware version running on the device.</returns>
        public static FirmwareVersion GetFirmwareVersion(this IDevice device) => device.GetFirmwareVersion(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries the firmware running on the device at the given <paramref name="address"/>.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query the firmware version.</param>
        /// <returns>The firmware version running on the device at the given <paramref name="address"/>.</returns>
        public static FirmwareVersion GetFirmwareVersion(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, IDENTSubcommand.VERSION);
            // The version is read as ASCII and ends at the first null byte. FirmwareVersion.Parse
            // then decides which formats are accepted.
            var stringData = AsciiString.From(readPacket, StringProperties.NullTerminated);
            return FirmwareVersion.Parse(stringData.Value);
        }

        /// <summary>
        /// Queries the version requirements of the connected device.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The version requirements of the device.</returns>
        public static VersionRequirement GetVersionRequirement(this IDevice device) => device.GetVersionRequirement(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries the version requirements of the device at the given <paramref name="address"/>.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query the version requirement.</param>
        /// <returns>The version requirements of the device at the given address.</returns>
        public static VersionRequirement GetVersionRequirement(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, IDENTSubcommand.VERSION_REQ);

            // Major and minor are one byte each, so each ranges 0 to 255. Bytes 2, 5 give
            // requirement 2.5. The reply needs at least two bytes.
            int major = readPacket[0];
            int minor = readPacket[1];
            return new VersionRequirement(major, minor);
        }

        /// <summary>
        /// Queries whether the given device is busy with video streaming or not.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <returns>The value returned by the device.</returns>
        public static bool IsCameraBusy(this IDevice device) => device.IsCameraBusy(device.PrimaryGnpAddress);

        /// <summary>
        /// Queries whether the given device is busy with video streaming or not.
        /// </summary>
        /// <param name="device">The device on which to execute this query.</param>
        /// <param name="address">The address of the device from which to query the camera status.</param>
        /// <returns>The value returned by the device.</returns>
        public static bool IsCameraBusy(this IDevice device, Address address)
        {
            var readPacket = device.SendGnpReadPacket(address, VIDEOSubcommand.CAMERA_STATUS);
            var value = readPacket[0];
            // Values outside CameraStatus count as not busy, so only 1, 2 or 3 report busy.
            // Enum.IsDefined needs a value of the enum's underlying type (byte) and throws for
            // other integral types, so keep value and the enum's base type in step.
            return value != (int)CameraStatus.Off && System.Enum.IsDefined(typeof(CameraStatus), value);
        }

        /// <summary>
        /// Sends the read request and blocks until the reply arrives.
        /// </summary>
        private static PacketData SendGnpReadPacket(this IDevice device, Address address, Subcommand subcommand)
        {
            return device.ReadAsync(address, subcommand).GetAwaiter().GetResult();
        }

        /// <summary>
        /// CAMERA_STATUS results as reported by the device.
        /// </summary>
        private enum CameraStatus : byte
        {
            /// <summary>
            /// IsCameraBusy depends on these numeric values: Off must stay 0, and every busy state
            /// needs a defined member, or it reads as not busy.
            /// </summary>
            Off = 0,
            VideoStreaming = 1,
            AudioStreaming = 2,
            VideoAndAudioStreaming = 3
        }
    }
}
