/*
 * Compares the firmware of the one matched device with a version given on the command line and
 * prints whether the device is older, newer or current. The version is parsed before any device is
 * looked up, so bad input fails fast with InvalidArguments.
 */
using System;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CydaZo.Matching;

namespace CydaZo.Commands
{
    [CommandInfo("Check Device Firmware",
        Description = "Check if the matched device is on at least the specified firmware version")]
    public class FirmwareStatusCheckCommand : AsyncCommand<ExitCode, FirmwareStatusCheckSettings>
    {
        private readonly ICommandLineQueryDeviceMatcher deviceMatcher;

        public FirmwareStatusCheckCommand(ICommandLineQueryDeviceMatcher deviceMatcher)
        {
            this.deviceMatcher = deviceMatcher;
        }

        public override async Task<ExitCode> InvokeAsync(FirmwareStatusCheckSettings parameters)
        {
            var targetFirmware = FirmwareVersion.Parse(parameters.FirmwareVersion);
            // Unreadable text is detected by comparing the result with Unknown, and this happens
            // before any device is touched.
            if (targetFirmware == FirmwareVersion.Unknown)
            {
                Console.WriteLine($"Invalid firmware version '{parameters.FirmwareVersion}'");
                return ExitCode.InvalidArguments;
            }

            // There is no try/catch here, so exceptions from matching or from reading the firmware
            // reach the caller instead of being mapped to an exit code.
            var device = await deviceMatcher.GetMatchingDeviceAsync();
            var deviceFirmware = await device.GetFirmwareVersionAsync();

            string message;
            // The target is checked first as an upgrade and then as a downgrade. When neither
            // holds, the device is reported as up to date.
            if (targetFirmware.IsUpgradeFrom(deviceFirmware))
            {
                message = $"[Older]: Device is on an older firmware version: {deviceFirmware}";
            }
            else if (targetFirmware.IsDowngradeFrom(deviceFirmware))
            {
                message = $"[Newer]: Device is on a newer firmware version: {deviceFirmware}";
            }
            else
            {
                message = "[OK]: Device is up to date.";
            }

            Console.WriteLine(message);
            // Every comparison result returns Success, and only the printed text tells them apart.
            return ExitCode.Success;
        }
    }
}
