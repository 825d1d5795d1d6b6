/*
 * Reads one MIB leaf with VCPGET and turns the tool's text output into a LinkStatusResult holding
 * a VCP code, a status message and a value. Unlike the MAC-addressed queries, it passes only port,
 * leaf address and leaf size, with no MAC, TPG or subsystem arguments. ExecuteAsync throws when
 * the tool reports failure and otherwise hands the output to ParseOutput.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System;
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Checks the local/remote link status.
    /// </summary>
    public class CheckLinkStatusCommand : CommandBase<LinkStatusResult>
    {
        private readonly string _portId;
        private readonly MibParameter _mibParameter;

        public CheckLinkStatusCommand(CommandExecutor executor, string portId, MibParameter mibParameter)
            : base(executor)
        {
            _portId = portId;
            _mibParameter = mibParameter;
        }

        public override async Task<LinkStatusResult> ExecuteAsync()
        {
            var result = await Executor.ExecuteAsync(
                _portId, VCPGET,
                _mibParameter.GetLeafAddressString(),
                _mibParameter.GetLeafSizeString()).ConfigureAwait(false);

            // A failed run becomes an InvalidOperationException whose message carries only the
            // exit code, not standard error.
            if (!result.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to check link status. Exit code: {result.ExitCode}");
            }

            return ParseOutput(result);
        }

        internal override LinkStatusResult ParseOutput(CommandResult result)
        {
            var lines = ParsingHelper.SplitLines(result.StandardOutput);
            var vcpCode = string.Empty;
            var statusMessage = string.Empty;
            var value = string.Empty;

            // Each matching line overwrites the earlier value, so the last match wins. A field
            // whose line never appears stays an empty string, not null.
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("VCP code:", StringComparison.OrdinalIgnoreCase))
                {
                    // The first two tokens are taken as the "VCP code:" prefix words. The third
                    // token is the code, and an optional fourth token, with its surrounding
                    // parentheses removed, is the message.
                    var parts = ParsingHelper.SplitSpaces(trimmed);
                    if (parts.Length >= 3)
                    {
                        vcpCode = parts[2];
                        if (parts.Length >= 4)
                        {
                            statusMessage = parts[3].Trim('(', ')');
                        }
                    }
                }
                else if (trimmed.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    // The token after the "Value:" prefix is kept. A bare "Value:" line leaves the
                    // earlier value unchanged.
                    var parts = ParsingHelper.SplitSpaces(trimmed);
                    if (parts.Length >= 2)
                    {
                        value = parts[1];
                    }
                }
            }

            return new LinkStatusResult
            {
                VcpCode = vcpCode,
                StatusMessage = statusMessage,
                Value = value
            };
        }
    }
}
