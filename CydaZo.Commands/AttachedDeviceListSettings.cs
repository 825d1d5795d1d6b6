/*
 * Holds the options for listing attached devices. The required switch selects the command, and the
 * parameter groups carry the logging and discovery settings. The DeviceInfo.xml path is read
 * through the configuration interfaces the class implements.
 */
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public class AttachedDeviceListSettings
        : ILogConfiguration,
        IDeviceInfoConfiguration,
        IDeviceDiscoveryConfiguration
    {
        [Switch("listattacheddevices", "attached")]
        [Required]
        public bool ListAttachedDevices { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }

        [ParameterGroup(Description = "Device Discovery")]
        public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }

        /// <summary>
        /// Defaults to DeviceInfo.xml beside the running assembly. If no directory can be taken
        /// from the assembly location, the empty fallback leaves a bare file name, which resolves
        /// against the current directory.
        /// </summary>
        [Parameter("x", Description = "List the attached devices that match an entry in the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
