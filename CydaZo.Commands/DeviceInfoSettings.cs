/*
 * Holds the options for the info command. The required info switch selects it, and device
 * identification describes what the matcher looks for. The logging and discovery groups configure
 * those services through the implemented interfaces, and OutputFormat picks the formatter that
 * DeviceInfoCommand uses.
 */
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;
using System.IO;
using System.Reflection;

namespace CydaZo.Commands
{
    public class DeviceInfoSettings
        : ILogConfiguration,
        IDeviceMatchConfiguration,
        IDeviceDiscoveryConfiguration,
        IDeviceInfoConfiguration
    {
        [Switch("info")]
        [Required]
        public bool ListDevices { get; set; }

        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }

        [Parameter("format", Description = "Output Format")]
        public Output.OutputFormat OutputFormat { get; set; }

        [ParameterGroup(Description = "Device Discovery")]
        public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }

        /// <summary>
        /// Defaults to DeviceInfo.xml in the folder of the running assembly. If that folder cannot
        /// be found, it falls back to a bare file name.
        /// </summary>
        [Parameter("x", Description = "Include the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml"); 

    }
}
