/*
 * Reads a device's ITE firmware version. ExecuteAsync sends a VCP GET built from the MIB query for
 * the given MAC and throws if the run fails. ParseOutput then takes the hex token from the value
 * line, decodes it to ASCII, keeps the text after the first underscore and splits that text into
 * numbers for a System.Version. Each malformed stage throws ArgumentException.
 */
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Retrieves the ITE firmware version from the device via VCP GET operation.
    /// </summary>
    public class GetIteFirmwareVersionCommand : CommandBase<Version>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance that queries the ITE version for a specific device MAC address.
        /// </summary>
        public GetIteFirmwareVersionCommand(
            CommandExecutor executor,
            string portId,
            MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP GET operation for ITE version and parses the result.
        /// </summary>
        public override async Task<Version> ExecuteAsync()
        {
            // Create MIB parameter for ITE version query
            var mibParam = MibParameters.CreateIteFirmwareVersionQuery(_deviceMacAddress);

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

            // A failed run throws with the exit code and standard error, so parsing only ever sees
            // output from successful runs.
            if (!commandResult.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to get running firmware version. Exit code: {commandResult.ExitCode}. Error: {commandResult.StandardError}");
            }

            return ParseOutput(commandResult);
        }

        /// <summary>
        /// Parses the command output to extract the ITE firmware version.
        /// The value is a hex-encoded ASCII payload whose version follows an '_'.
        /// </summary>
        internal override Version ParseOutput(CommandResult result)
        {
            var versionSuffix = ParseAsciiVersionSuffix(ExtractValue(result.StandardOutput));
            var (major, minor, patch) = ParseVersionComponents(versionSuffix);

            // The three-argument Version constructor puts patch into Build and throws on negative
            // parts, which int.TryParse can produce from a leading minus.
            return new Version(major, minor, patch);
        }

        private static string ExtractValue(string output)
        {
            var lines = ParsingHelper.SplitLines(output);
            string value = string.Empty;

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();
                // Every line starting with the VALUE label is considered, and the last one that
                // has a token wins. Only the first token after the label is kept.
                if (trimmedLine.StartsWith(VALUE, StringComparison.OrdinalIgnoreCase))
                {
                    var parts = ParsingHelper.SplitSpaces(trimmedLine);
                    if (parts.Length >= 2)
                    {
                        value = parts[1];
                    }
                }
            }

            // A missing value line, or one with no token, throws here, which also keeps an empty
            // string away from the hex decoder.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("No version value found in output");
            }

            return value;
        }

        private static string ParseAsciiVersionSuffix(string value)
        {
            // Two hex digits are needed per byte, in upper or lower case; for example, an
            // odd-length value such as "5F3" is rejected.
            if (value.Length % 2 != 0 || !value.All(Uri.IsHexDigit))
            {
                throw new ArgumentException($"ITE version value is not a valid hex ASCII payload: {value}");
            }

            var bytes = new byte[value.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(value.Substring(i * 2, 2), 16);
            }

            // Trailing NUL and space padding is removed before the search. Example: "58595F312E32"
            // decodes to "XY_1.2".
            var ascii = System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0', ' ');
            var suffixStart = ascii.IndexOf('_');
            // A missing underscore, or one at the very end, leaves no version text and throws.
            if (suffixStart < 0 || suffixStart == ascii.Length - 1)
            {
                throw new ArgumentException($"ITE version payload does not contain a version suffix after '_': {ascii}");
            }

            // The text after the first underscore is kept, so "XY_1.2" gives "1.2".
            return ascii.Substring(suffixStart + 1).Trim();
        }

        private static (int Major, int Minor, int Patch) ParseVersionComponents(string versionText)
        {
            var parts = versionText.Split('.');
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new ArgumentException($"ITE version must be in major.minor or major.minor.patch format: {versionText}");
            }

            var minor = 0;
            if (!int.TryParse(parts[0], out var major) ||
                !int.TryParse(parts[1], out minor) ||
                (parts.Length == 3 && !int.TryParse(parts[2], out var patchCandidate)))
            {
                throw new ArgumentException($"ITE version contains non-numeric components: {versionText}");
            }

            // The patch text was already checked above and is parsed again here for its value. A
            // two-part version gets patch 0, so "1.2" returns (1, 2, 0).
            var patch = parts.Length == 3 && int.TryParse(parts[2], out patchCandidate)
                ? patchCandidate
                : 0;

            return (major, minor, patch);
        }
    }
}
