/*
 * Prints a table of every device entry in the firmware update info repository. It only reads the
 * repository and never contacts attached hardware.
 */
using System;
using System.Linq;
using System.Text;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.View;

namespace CydaZo.Commands
{
    [CommandInfo("List Supported Devices")]
    public class ListDevicesCommand : Command<ExitCode, DeviceListSettings>
    {
        private readonly IDeviceFwuInfoRepository deviceInfo;

        public ListDevicesCommand(IDeviceFwuInfoRepository deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        public override ExitCode Invoke(DeviceListSettings settings)
        {
            var columns = new ColumnConfiguration<Device>
            {
                {"Name", d => d.Name},
                {"PID (hex)", d => d.ProductId.Value.ToString("X4")},
                {"PID (dec)", d => d.ProductId},
                {"FWU protocol id", PrintProtocolIds}
            };

            Console.WriteLine(TablePrinter.PrintTable(deviceInfo.ToArray(), columns));
            return ExitCode.Success;
        }

        /// <summary>
        /// The main protocol comes first and the alternatives follow, separated by commas. For
        /// example, main 3 with alternatives 5 and 7 gives "3, 5, 7".
        /// </summary>
        private static string PrintProtocolIds(Device d)
        {
            var protocols = new StringBuilder();
            protocols.Append(d.Protocol.Id);
            foreach (var alternativeProtocol in d.AlternativeProtocols)
            {
                protocols.Append($", {alternativeProtocol.Id}");
            }
            return protocols.ToString();
        }
    }
}
