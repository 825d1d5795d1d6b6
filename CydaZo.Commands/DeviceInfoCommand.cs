/*
 * Matches devices against the command line query, builds a DeviceInfo for each match and prints
 * them all in the format chosen in the settings. When there are no matches it prints a line and
 * still succeeds. Matching failures print their message and other failures are logged, and both
 * return the exit code mapped from their exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CydaZo.Helpers;
using CydaZo.Matching;
using CydaZo.Output;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("Info About Matching Devices")]
    public class DeviceInfoCommand : AsyncCommand<ExitCode, DeviceInfoSettings>
    {
        private readonly ILogger logger;

        private readonly ICommandLineQueryDeviceMatcher matcher;

        private readonly IDeviceInfoFormatterFactory formatterFactory;

        public DeviceInfoCommand(
            ILogger logger, 
            ICommandLineQueryDeviceMatcher matcher, 
            IDeviceInfoFormatterFactory formatterFactory)
        {
            this.logger = logger;
            this.matcher = matcher;
            this.formatterFactory = formatterFactory;
        }

        /// <summary>
        /// Matching failures are reported on the console and return the exit code of their
        /// exception, as a failed update does.
        /// </summary>
        public override async Task<ExitCode> InvokeAsync(DeviceInfoSettings settings)
        {
            try
            {
                // The query is taken by the matcher itself; settings are read only for the output
                // format.
                var matchingDevices = await matcher.GetAllMatchingDevicesAsync();

                if (!matchingDevices.Any())
                {
                    Console.WriteLine("No matching devices found");
                }
                else
                {
                    await OutputDevicesAsync(matchingDevices, settings);
                }
            }
            catch (DeviceMatchingException e)
            {
                Console.WriteLine("Error: " + e.Message);
                return ExitCodeExceptionMapping.GetExitCode(e);
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred");
                // Only this branch writes to the log, so a matching error appears on the console
                // but never in the log.
                logger.LogError(e, $"An unexpected error occurred: {e.Message}");
                return ExitCodeExceptionMapping.GetExitCode(e);
            }
            return ExitCode.Success;
        }

        private async Task OutputDevicesAsync(
            System.Collections.Generic.IReadOnlyList<CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.MatchingDevice> matchingDevices, 
            DeviceInfoSettings settings)
        {
            // Each match is turned into a DeviceInfo before any output starts. If building one of
            // them throws, nothing is printed and one of the catch blocks above handles it.
            var deviceInfos = await matchingDevices
                .SelectAsync(d => DeviceInfo.From(d));
                
            // A formatter is created for settings.OutputFormat on every call and formats the whole
            // list as one block of text.
            Console.WriteLine(formatterFactory.Create(settings.OutputFormat).Format(deviceInfos));
        }
    }
}
