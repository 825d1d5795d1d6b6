/*
 * Adds a device firmware update info file named on the command line and lists the devices it
 * describes. If the converter recognises JSON input, the file it returns replaces the given name.
 * That file is then parsed, added to the store, and its device names are printed. Any failure
 * becomes DeviceInfoXmlFileSyntaxError, and the converter's Cleanup runs last on every path.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.Configuration;
using Microsoft.Extensions.Logging;

namespace CydaZo.Commands
{
    [CommandInfo("Add device firmware update info")]
    public class SaveFirmwareUpdateInfoCommand : Command<ExitCode, SaveDeviceFirmwareUpdateInfoCommandSettings>
    {
        private readonly ILogger logger;
        private readonly IDeviceInfoParser deviceInfoParser;
        private readonly IDeviceInfoStore deviceInfoStore;
        private readonly IJsonFirmwareUpdateInfoConverter jsonConfigurationConverter;

        public SaveFirmwareUpdateInfoCommand(
            ILogger logger,
            IDeviceInfoParser deviceInfoParser,
            IDeviceInfoStore deviceInfoStore,
            IJsonFirmwareUpdateInfoConverter jsonConfigurationConverter)
        {
            this.logger = logger;
            this.deviceInfoParser = deviceInfoParser;
            this.deviceInfoStore = deviceInfoStore;
            this.jsonConfigurationConverter = jsonConfigurationConverter;
        }

        public override ExitCode Invoke(SaveDeviceFirmwareUpdateInfoCommandSettings settings)
        {
            try
            {
                var filename = settings.DeviceInfoFilename;
                
                // From here on only the converted file name is used, while settings keep the
                // user's original name for the error message.
                if (jsonConfigurationConverter.IsJsonConfiguration(settings))
                {
                    filename = jsonConfigurationConverter.ConvertJsonConfigurationToXml(settings);
                }

                // Parsing comes before storing, so a file that fails to parse throws here and is
                // never added to the store.
                var addedInfo = deviceInfoParser.LoadFrom(new[] { filename });
                deviceInfoStore.AddDeviceFwuInfoFile(filename);
                
                var outputBuilder = new StringBuilder();
                
                // For two devices named A and B this prints the count line, then " - A" and " -
                // B". WriteLine then adds one more line break after the builder's last one.
                outputBuilder
                    .AppendLine($"Added device firmware update info for {addedInfo.Count()} devices:");

                foreach (var device in addedInfo)
                {
                    outputBuilder.AppendLine($" - {device.Name}");
                }
                
                Console.WriteLine(outputBuilder.ToString());
            }
            catch (Exception ex)
            {
                // Every exception from conversion, parsing, storing or printing lands here and
                // yields DeviceInfoXmlFileSyntaxError. The message shows the filename as given,
                // not the converted one.
                Console.WriteLine("Could not parse the specified device firmware update info file:");
                Console.WriteLine(settings.DeviceInfoFilename);
                Console.WriteLine("Please check that the format of the file is correct.");
                
                logger.LogWarning(ex, "Could not parse the specified device firmware update info file");
                
                return ExitCode.DeviceInfoXmlFileSyntaxError;
            }
            finally
            {
                // Runs on success and failure alike, even when no conversion took place.
                jsonConfigurationConverter.Cleanup();
            }
            
            return ExitCode.Success;
        }
    }
    
    public class SaveDeviceFirmwareUpdateInfoCommandSettings : ILogConfiguration
    {
        [Parameter("addupdateinfo", Description = "Add device firmware update info.")]
        [Required]
        public string DeviceInfoFilename { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }
    }
}
