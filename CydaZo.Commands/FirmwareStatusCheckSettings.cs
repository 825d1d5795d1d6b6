/*
 * Holds the options for the firmware check command. The required version text is what the device
 * is compared against. Identification, logging, discovery and DeviceInfo.xml settings are reached
 * through the implemented interfaces.
 */
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public class FirmwareStatusCheckSettings
        : ILogConfiguration,
        IDeviceInfoConfiguration,
        IDeviceMatchConfiguration,
        IDeviceDiscoveryConfiguration
    {
        /// <summary>
        /// FirmwareStatusCheckCommand parses this text and returns InvalidArguments when the parsed
        /// result is FirmwareVersion.Unknown.
        /// </summary>
        [Parameter("checkversion", Description = "The firmware version to check against. Must be on the format '2.22.22'")]
        [Required]
        public string FirmwareVersion { get; set; }

        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }

        [ParameterGroup(Description = "Device Discovery")]
        public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }

        [Parameter("x", Description = "Include the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
