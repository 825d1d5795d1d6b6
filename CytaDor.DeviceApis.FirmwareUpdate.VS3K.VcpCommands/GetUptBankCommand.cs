using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves the UPT active bank information from the device via VCP GET operation.
    /// </summary>
    public class GetUptBankCommand : CommandBase<UptBankResult>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetUptBankCommand"/> class for a specific device.
        /// </summary>
        public GetUptBankCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP GET operation for UPT bank and parses the result.
        /// </summary>
        public override async Task<UptBankResult> ExecuteAsync()
        {
            var mibParam = MibParameters.CreateUptBankQuery(_deviceMacAddress);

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
                    $"Failed to get UPT bank. Exit code: {commandResult.ExitCode}. Error: {commandResult.StandardError}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract the UPT active bank.
        /// </summary>
        internal override UptBankResult ParseOutput(CommandResult result)
        {
            var lines = ParsingHelper.SplitLines(result.StandardOutput);
            string value = string.Empty;

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                if (trimmedLine.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    var parts = ParsingHelper.SplitSpaces(trimmedLine);
                    if (parts.Length >= 2)
                    {
                        // The last value line wins; an empty string is passed on when none is
                        // found.
                        value = parts[1];
                    }
                }
            }

            return UptBankResult.Parse(value);
        }
    }
}
