using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves the running firmware version from the device via VCP GET operation.
    /// </summary>
    public class GetRunningFirmwareVersionCommand : CommandBase<FirmwareVersion>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetRunningFirmwareVersionCommand"/> class for a specific device.
        /// </summary>
        public GetRunningFirmwareVersionCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP GET operation for firmware version and parses the result.
        /// </summary>
        public override async Task<FirmwareVersion> ExecuteAsync()
        {
            // Create MIB parameter for firmware version query
            var mibParam = MibParameters.CreateFirmwareVersionQuery(_deviceMacAddress);

            var args = new string[]
            {
                _portId,
                VCPGET,
                mibParam.GetDeviceMacAddressString(),
                mibParam.GetTPGString(),
                mibParam.GetSubsystemIdString(),
                mibParam.GetLeafAddressString(),
                mibParam.GetLeafSizeString()
            };

            var commandResult = await Executor.ExecuteAsync(args).ConfigureAwait(false);

            if (!commandResult.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to get running firmware version. Exit code: {commandResult.ExitCode}. Error: {commandResult.StandardError}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract the firmware version.
        /// Expected output format:
        /// "status: completed"
        /// "value: 08"
        /// "raw: "
        /// "08 00"
        /// </summary>
        internal override FirmwareVersion ParseOutput(CommandResult result)
        {
            var lines = ParsingHelper.SplitLines(result.StandardOutput);

            // Look for the "value:" line which contains the version value
            string value = string.Empty;

            // The last value line wins; its first token is handed to the hex version parser.
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                if (trimmedLine.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    // Extract version value from "value: {value}"
                    var parts = ParsingHelper.SplitSpaces(trimmedLine);
                    if (parts.Length >= 2)
                    {
                        value = parts[1];
                    }
                }
            }

            // Missing output is reported as ArgumentException, while a failed process was already
            // reported as InvalidOperationException.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("No version value found in output");
            }

            return FirmwareVersion.ParseVersionIdHex(value);
        }
    }
}
