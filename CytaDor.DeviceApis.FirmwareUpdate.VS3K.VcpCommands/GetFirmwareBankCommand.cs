/*
 * Reads the firmware-bank leaf of one device with VCPGET and turns the output into a
 * FirmwareBankResult. MAC, TPG, subsystem, leaf address and leaf size all come from
 * MibParameters.CreateFirmwareBankQuery. A failed run throws; otherwise ParseOutput pulls out the
 * value token and FirmwareBankResult.Parse reads it.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System;
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Queries firmware bank configuration.
    /// </summary>
    public class GetFirmwareBankCommand : CommandBase<FirmwareBankResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;

        public GetFirmwareBankCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        public override async Task<FirmwareBankResult> ExecuteAsync()
        {
            var mibParameter = MibParameters.CreateFirmwareBankQuery(_deviceMacAddress);
            var result = await Executor.ExecuteAsync(
                _portId, VCPGET,
                mibParameter.GetDeviceMacAddressString(),
                mibParameter.GetTPGString(),
                mibParameter.GetSubsystemIdString(),
                mibParameter.GetLeafAddressString(),
                mibParameter.GetLeafSizeString()).ConfigureAwait(false);

            // The exception message includes both the exit code and the tool's standard error.
            if (!result.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to get firmware bank. Exit code: {result.ExitCode}. Error: {result.StandardError}");
            }

            return ParseOutput(result);
        }

        internal override FirmwareBankResult ParseOutput(CommandResult result)
        {
            var lines = ParsingHelper.SplitLines(result.StandardOutput);
            string value = string.Empty;

            // Each line that starts with "Value:" after trimming (case ignored) replaces the
            // earlier value, so the last one wins. Only the token after the prefix is kept.
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    var parts = ParsingHelper.SplitSpaces(trimmed);
                    if (parts.Length >= 2)
                    {
                        value = parts[1];
                    }
                }
            }

            // If no Value line was found, an empty string is passed on, and
            // FirmwareBankResult.Parse decides what that means.
            return FirmwareBankResult.Parse(value);
        }
    }
}
