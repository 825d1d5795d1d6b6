using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves the MAC chain information from the device via VCP GET operation.
    /// </summary>
    public class GetMacChainCommand : CommandBase<MacChainQueryResult>
    {
        private readonly string _portId;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetMacChainCommand"/> class.
        /// </summary>
        /// <param name="executor">The command executor to use for running commands.</param>
        /// <param name="portId">The port identifier (e.g., "101").</param>
        public GetMacChainCommand(CommandExecutor executor, string portId)
            : base(executor)
        {
            _portId = portId;
        }

        /// <summary>
        /// Executes the VCP GET operation for MAC chain and parses the result.
        /// </summary>
        public override async Task<MacChainQueryResult> ExecuteAsync()
        {
            // The MAC chain query uses no device MAC and no TPG.
            var args = new string[]
            {
                _portId,
                VCPGET,
                MibParameters.MACChainQuery.GetLeafAddressString(),
                MibParameters.MACChainQuery.GetLeafSizeString()
            };

            var commandResult = await Executor.ExecuteAsync(args).ConfigureAwait(false);

            // Only the exit code goes into the message; standard error is not included here.
            if (!commandResult.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to get MAC chain. Exit code: {commandResult.ExitCode}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract MAC chain information.
        /// Expected output format:
        /// "status: completed"
        /// "value: 00 52 00 00 00 0200"
        /// "raw: "
        /// "00 52 00 00 00 02 00"
        /// </summary>
        internal override MacChainQueryResult ParseOutput(CommandResult result)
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
                        // The last value line wins and all its space-separated tokens after the
                        // label are joined into one hex string, whose fixed positions the parser
                        // reads.
                        value = string.Join("", parts, 1, parts.Length - 1);
                    }
                }
            }

            // An empty string reaches the parser when no value line is found; this method adds no
            // check of its own.
            return MacChainQueryResult.Parse(value);
        }
    }
}
