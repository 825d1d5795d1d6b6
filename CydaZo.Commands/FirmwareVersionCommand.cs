/*
 * Prints the firmware version of the single device that the command line query matches, and maps
 * any failure to an exit code.
 */
using System;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CydaZo.Matching;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("Get Device Firmware Version")]
    public class FirmwareVersionCommand : AsyncCommand<ExitCode, FirmwareVersionSettings>
    {
        private readonly ICommandLineQueryDeviceMatcher deviceMatcher;
        private readonly ILogger logger;

        public FirmwareVersionCommand(ILogger logger, ICommandLineQueryDeviceMatcher deviceMatcher)
        {
            this.deviceMatcher = deviceMatcher;
            this.logger = logger;
        }

        /// <summary>
        /// Every failure is logged and returns the exit code of its exception; only the version,
        /// or the error line, reaches the console.
        /// </summary>
        public override async Task<ExitCode> InvokeAsync(FirmwareVersionSettings parameters)
        {
            try
            {
                // Any exception from matching or from reading the version, including matching
                // errors, lands in the one catch below.
                var device = await deviceMatcher.GetMatchingDeviceAsync();
                Console.WriteLine(await device.GetFirmwareVersionAsync());
            }
            catch (Exception e)
            {
                // Unlike the info and match commands, this command gives matching errors no
                // message of their own; they get the same generic line.
                Console.WriteLine("An unexpected error occurred");
                logger.LogError(e, $"An unexpected error occurred: {e.Message}");
                return ExitCodeExceptionMapping.GetExitCode(e);
            }

            return ExitCode.Success;
        }
    }
}
