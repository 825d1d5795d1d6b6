/*
 * Formats devices as a plain text table with a header row and one row per device, each ending in a
 * newline. Every column is padded on the right to the length of its longest entry, header
 * included, and columns are separated by three spaces. Protocol IDs appear as their integer values
 * joined by commas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.Output
{
    public class TabularDeviceInfoFormatter : IDeviceInfoFormatter
    {
        private const string Spacing = "   ";

        private static readonly string[] DeviceInfoHeader =
        {
            "Name",
            "Serial Number",
            "Firmware Version",
            "Protocol ID",
        };

        public string Format(IEnumerable<DeviceInfo> devices)
        {
            // The sequence is materialized because it is enumerated once for each of the four
            // widths and once more for the rows.
            devices = devices.ToArray();
            
            // For example, with names "Alpha Pro" and "X", the width is 9; with only "X", it stays
            // at the header's 4. An empty list prints only the header row.
            var nameLength = MaxLength(devices, d => d.Name, DeviceInfoHeader[0]);
            var serialNumberLength = MaxLength(devices, d => d.SerialNumber, DeviceInfoHeader[1]);
            var versionLength = MaxLength(devices, d => d.FirmwareVersion, DeviceInfoHeader[2]);
            var protocolIdsLength = MaxLength(devices, d => FormatProtocolIds(d.FirmwareUpdateProtocolIds), DeviceInfoHeader[3]);
            
            var builder = new StringBuilder();
            builder.AppendLine(DeviceInfoHeader[0].PadRight(nameLength) + Spacing +
                               DeviceInfoHeader[1].PadRight(serialNumberLength) + Spacing +
                               DeviceInfoHeader[2].PadRight(versionLength) + Spacing +
                               DeviceInfoHeader[3].PadRight(protocolIdsLength));

            foreach (var device in devices)
            {
                builder.AppendLine(device.Name.PadRight(nameLength) + Spacing +
                                   device.SerialNumber.PadRight(serialNumberLength) + Spacing +
                                   device.FirmwareVersion.PadRight(versionLength) + Spacing +
                                   FormatProtocolIds(device.FirmwareUpdateProtocolIds).PadRight(protocolIdsLength));
            }
            return builder.ToString();
        }

        private static string FormatProtocolIds(IEnumerable<FirmwareUpdateProtocolId> protocolIds)
        {
            // For example, IDs whose values are 1 and 3 give "1,3", and an empty list gives "".
            return string.Join(",", protocolIds.Select(p => (int) p));
        }

        /// <summary>
        /// Starts from the header length and widens to the longest selected value, so a column is
        /// never narrower than its header.
        /// </summary>
        private static int MaxLength(IEnumerable<DeviceInfo> devices, Func<DeviceInfo, string> selector, string headerLabel)
        {
            var maxNameLength = headerLabel.Length;
            foreach (var device in devices)
            {
                var value = selector(device);
                maxNameLength = Math.Max(maxNameLength, value.Length);
                maxNameLength = Math.Max(maxNameLength, headerLabel.Length);
            }

            return maxNameLength;
        }
    }
}
