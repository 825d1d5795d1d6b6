/*
 * Prints the name of each device that matches the command line query, one per line after " - ".
 * Matching errors print their message, other failures are logged, and both return the exit code
 * mapped from their exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CydaZo.Matching;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("List Matching Devices")]
    public class MatchDevicesCommand : AsyncCommand<ExitCode, DeviceMatchSettings>
    {
        private readonly ILogger logger;
        private readonly ICommandLineQueryDeviceMatcher matcher;

        public MatchDevicesCommand(ILogger logger, ICommandLineQueryDeviceMatcher matcher)
        {
            this.logger = logger;
            this.matcher = matcher;
        }

        /// <summary>
        /// Matching errors show their message and other failures are logged; both return the
        /// exit code of their exception.
        /// </summary>
        public override async Task<ExitCode> InvokeAsync(DeviceMatchSettings settings)
        {
            try
            {
                var matchingDevices = await matcher.GetAllMatchingDevicesAsync();
                // There is no early return here; the loop below sees an empty list, prints
                // nothing, and the command still returns Success.
                if (!matchingDevices.Any())
                {
                    Console.WriteLine("No matching devices found");
                }

                foreach (var matchingDevice in matchingDevices)
                {
                    // Names are fetched one at a time, so the lines come out in the matcher's
                    // order.
                    Console.WriteLine(@" - " + await matchingDevice.GetNameAsync());
                }
            }
            catch (DeviceMatchingException e)
            {
                // Matching errors are shown to the user but not logged, unlike the general catch
                // below.
                Console.WriteLine("Error: " + e.Message);
                return ExitCodeExceptionMapping.GetExitCode(e);
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred");
                logger.LogError(e, $"An unexpected error occurred: {e.Message}");
                return ExitCodeExceptionMapping.GetExitCode(e);
            }

            return ExitCode.Success;
        }
    }
}
