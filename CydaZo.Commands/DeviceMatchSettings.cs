/*
 * Holds the command-line options for device matching, bound through the parser attributes on each
 * property. Because it implements three configuration interfaces, other code can take just the
 * logging, device-info or matching view of one parsed object.
 */
using CydaZo.Configuration;
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;

namespace CydaZo.Commands
{
    public class DeviceMatchSettings : ILogConfiguration, IDeviceInfoConfiguration, IDeviceMatchConfiguration
    {
        [Switch("match")]
        [Required]
        public bool ListDevices { get; set; }

        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }

        [ParameterGroup(Description = "Device Discovery")]
        public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }

        [Parameter("x", Description = "Include the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
            "DeviceInfo.xml");
    }
}
