/*
 * Holds the port ID, the two MAC addresses, the serial number and the system firmware version in
 * one object whose values are set once, in the constructor, and cannot be changed afterwards.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Combined system information from all VCP queries.
    /// This is a completely immutable type with get-only properties.
    /// </summary>
    public sealed class CombinedSystemInfo
    {
        public string PortId { get; }
        public MacAddress CorMac { get; }
        public MacAddress ForMac { get; }
        public SerialNumber SerialNumber { get; }
        public string SystemFirmwareVersion { get; }

        public CombinedSystemInfo(
            string portId,
            MacAddress corMac,
            MacAddress forMac,
            SerialNumber serialNumber,
            string systemFirmwareVersion)
        {
            // Only the two strings are checked; a null, empty or whitespace port ID or firmware
            // version throws before any property is assigned.
            if (string.IsNullOrWhiteSpace(portId))
                throw new ArgumentException("Port ID cannot be null or whitespace", nameof(portId));

            if (string.IsNullOrWhiteSpace(systemFirmwareVersion))
                throw new ArgumentException("System firmware version cannot be null or whitespace", nameof(systemFirmwareVersion));

            PortId = portId;
            CorMac = corMac;
            ForMac = forMac;
            SerialNumber = serialNumber;
            SystemFirmwareVersion = systemFirmwareVersion;
        }
    }
}
