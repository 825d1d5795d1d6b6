using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves available ports from the device via ports command using the CommandExecutor.
    /// </summary>
    public class GetPortsCommand : CommandBase<IReadOnlyList<Port>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetPortsCommand"/> class.
        /// </summary>
        /// <param name="executor">The command executor to use for running commands.</param>
        public GetPortsCommand(CommandExecutor executor)
            : base(executor)
        {
        }

        /// <summary>
        /// Executes the ports command and parses the result.
        /// </summary>
        public override async Task<IReadOnlyList<Port>> ExecuteAsync()
        {
            // Build ports command command: ports
            var args = new[] { "ports" };

            var result = await Executor.ExecuteAsync(args).ConfigureAwait(false);

            if (!result.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to get ports. Exit code: {result.ExitCode}");
            }

            return ParseOutput(result);
        }

        /// <summary>
        /// Parses the command output to extract available port information.
        /// </summary>
        internal override IReadOnlyList<Port> ParseOutput(CommandResult result)
        {
            var ports = new List<Port>();
            var lines = ParsingHelper.SplitLines(result.StandardOutput);

            // Port rows are accepted only after the header line, so any text before it is ignored.
            var pastHeader = false;
            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Skip empty lines and error messages
                if (string.IsNullOrWhiteSpace(trimmedLine) || trimmedLine.StartsWith("Failed"))
                {
                    continue;
                }

                // Detect and skip the header line
                if (trimmedLine.StartsWith("port"))
                {
                    pastHeader = true;
                    continue;
                }

                // Skip separator lines (dashes)
                if (trimmedLine.All(c => c == '-'))
                {
                    continue;
                }

                // Parse port information
                if (pastHeader)
                {
                    var port = ParsePortLine(trimmedLine);
                    if (port != null)
                    {
                        ports.Add(port);
                    }
                }
            }

            return ports.AsReadOnly();
        }

        /// <summary>
        /// Parses a single port line and returns a Port object.
        /// Example: "101     devm1    USB cable provided with ADU"
        /// </summary>
        private static Port ParsePortLine(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                return null;
            }

            // Split by whitespace
            var parts = ParsingHelper.SplitSpaces(line);

            // Expecting at least: port ID, name, and some description
            if (parts.Length < 3)
            {
                return null;
            }

            var portId = parts[0];
            var name = parts[1];

            // Description is everything after the name
            var descPart = string.Join(" ", parts.Skip(2));
            var description = descPart;

            return new Port
            {
                PortId = portId,
                Name = name,
                Description = description
            };
        }
    }
}
