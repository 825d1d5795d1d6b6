/*
 * Holds the options for the firmware version command: a required switch plus identification,
 * logging, discovery and DeviceInfo.xml settings, read through the implemented interfaces.
 */
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public class FirmwareVersionSettings
        : ILogConfiguration,
        IDeviceInfoConfiguration,
        IDeviceMatchConfiguration,
        IDeviceDiscoveryConfiguration
    {
        /// <summary>
        /// The switch only selects the command; FirmwareVersionCommand never reads its value.
        /// </summary>
        [Switch("firmwareversion")]
        [Required]
        public bool FirmwareVersion { get; set; }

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
