using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Queries the VIA/TELEMETRY operation mode via VCP GET.
    /// </summary>
    public class GetOperationModeCommand : CommandBase<OperationModeResult>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance that queries operation mode for a specific device MAC address.
        /// </summary>
        public GetOperationModeCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP GET operation for VIA operation mode and parses the result.
        /// </summary>
        public override async Task<OperationModeResult> ExecuteAsync()
        {
            var mibParam = MibParameters.CreateOperationModeQuery(_deviceMacAddress);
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
                    $"Failed to get operation mode. Exit code: {commandResult.ExitCode}. Error: {commandResult.StandardError}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract the VIA/TELEMETRY operation mode.
        /// </summary>
        internal override OperationModeResult ParseOutput(CommandResult result)
        {
            var value = string.Empty;

            // Lines are not trimmed, so a value line with leading whitespace is ignored.
            var valueLines = result.StandardOutput
                .Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Where(line => line.StartsWith(VALUE, System.StringComparison.OrdinalIgnoreCase))
                .Select(line => new { Line = line, Parts = ParsingHelper.SplitColon(line) })
                .Where(x => x.Parts.Length == 2)
                .Select(x => x.Parts);

            // The last matching line wins; with no match an empty string is parsed.
            foreach (var parts in valueLines)
            {
                value = parts[1].Trim();
            }

            return OperationModeResult.Parse(value);
        }
    }
}
