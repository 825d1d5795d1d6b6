/*
 * Prints a table of the supported devices the repository finds attached. A DeviceGroup gets a
 * header row followed by one indented row per connection, and any other device gets a single row.
 * A failure while querying or printing is logged and mapped to an exit code.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CydaZo.Devices.Matching;
using CydaZo.View;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("List Attached Supported Devices",
        Description = "Get a list of all USB devices attached to the system.")]
    public class ListAttachedDevicesCommand : AsyncCommand<ExitCode, AttachedDeviceListSettings>
    {
        private readonly IMatchingDeviceRepository deviceRepository;
        private readonly ILogger logger;

        public ListAttachedDevicesCommand(ILogger logger, IMatchingDeviceRepository deviceRepository)
        {
            this.deviceRepository = deviceRepository;
            this.logger = logger;
        }

        /// <summary>
        /// Errors while listing are logged and shown as a generic line, and the command returns
        /// the exit code of the exception.
        /// </summary>
        public override async Task<ExitCode> InvokeAsync(AttachedDeviceListSettings settings)
        {
            try
            {
                // The order of the entries sets the order of the table's columns. Each header is
                // paired with the PrintableDevice property it shows.
                var columns = new ColumnConfiguration<PrintableDevice>
                {
                    {"Name", d => d.Name},
                    {"VID (hex)", d => d.Vid},
                    {"PID (hex)", d => d.Pid},
                    {"Device Instance Id", d => d.DeviceInstanceId},
                    {"FW", d => d.FirmwareVersion},
                    {"Type", d => d.ConnectionType}
                };

                // The whole list is built, with every name and firmware version awaited, before
                // anything prints. If one device fails, no partial table appears.
                var attachedDevices = await ListAttachedDevicesAsync();

                // Group header rows count here, so a group with no connections still gives a
                // one-row table instead of the "No supported devices" line.
                if (attachedDevices.Count == 0)
                {
                    Console.WriteLine("No supported devices attached");
                }
                else
                {
                    Console.WriteLine(TablePrinter.PrintTable(attachedDevices, columns));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred");
                logger.LogError(e, $"An unexpected error occurred: {e.Message}");
                return ExitCodeExceptionMapping.GetExitCode(e);
            }

            return ExitCode.Success;
        }

        /// <summary>
        /// Devices are handled one at a time in repository order, and each name and firmware read
        /// is awaited in turn.
        /// </summary>
        private async Task<IReadOnlyList<PrintableDevice>> ListAttachedDevicesAsync()
        {
            var attachedDevices = new List<PrintableDevice>();
            var devices = await deviceRepository.GetAvailableDevicesAsync();
            foreach (var device in devices)
            {
                // A group's own row carries only its name, created by PrintableDevice.Group; the
                // ids, firmware and connection type come from each of its connections.
                if (device is DeviceGroup g)
                {
                    var groupName = await device.GetNameAsync();

                    attachedDevices.Add(PrintableDevice.Group(groupName));

                    foreach (var connection in g)
                    {
                        // Each connection row repeats the group's name, indented by two spaces.
                        // For example, a group named X with two connections gives the rows "X", "
                        // X" and "  X".
                        attachedDevices.Add(
                            new PrintableDevice(
                                "  " + await device.GetNameAsync(),
                                connection.VendorId,
                                connection.ProductId,
                                connection.DeviceInstanceId,
                                await connection.GetFirmwareVersionAsync(),
                                connection.ConnectionType.Name
                            )
                        );
                    }
                }
                else
                {
                    // A device that is not a group fills every column from its own values.
                    attachedDevices.Add(
                        new PrintableDevice(
                            await device.GetNameAsync(),
                            device.VendorId,
                            device.ProductId,
                            device.DeviceInstanceId,
                            await device.GetFirmwareVersionAsync(),
                            device.ConnectionType.Name
                        )
                    );
                }
            }

            return attachedDevices;
        }
    }
}
