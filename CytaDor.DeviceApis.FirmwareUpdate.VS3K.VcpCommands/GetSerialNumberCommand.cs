using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves the device serial number via VCP GET operation.
    /// </summary>
    public class GetSerialNumberCommand : CommandBase<SerialNumber>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetSerialNumberCommand"/> class for a specific device.
        /// </summary>
        public GetSerialNumberCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP GET operation for serial number and parses the result.
        /// </summary>
        public override async Task<SerialNumber> ExecuteAsync()
        {
            var mibParam = MibParameters.CreateSerialNumberQuery(_deviceMacAddress);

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
                    $"Failed to get serial number. Exit code: {commandResult.ExitCode}. Error: {commandResult.StandardError}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract the serial number.
        /// Expected output format:
        /// "status: completed"
        /// "value: {hex ASCII payload}"
        /// "raw: "
        /// "{raw bytes}"
        /// </summary>
        internal override SerialNumber ParseOutput(CommandResult result)
        {
            var lines = ParsingHelper.SplitLines(result.StandardOutput);

            // Unlike the other queries, the first value line that has a token is returned
            // immediately.
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                if (trimmedLine.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    var parts = ParsingHelper.SplitSpaces(trimmedLine);
                    if (parts.Length >= 2)
                    {
                        // The value is passed to the hex ASCII parser as the first space-separated
                        // token only.
                        return SerialNumber.ParseHexAscii(parts[1]);
                    }
                }
            }

            // Reached only when no value line carries a token after the prefix.
            throw new ArgumentException("No serial number value found in output");
        }
    }
}
