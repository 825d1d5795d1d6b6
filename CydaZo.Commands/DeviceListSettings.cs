/*
 * Holds the options for listing the devices described in a DeviceInfo.xml file: only the required
 * switch and the file path, with no logging, discovery or matching settings.
 */
using System.IO;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;

namespace CydaZo.Commands
{
    public class DeviceListSettings : IDeviceInfoConfiguration
    {
        [Switch("listdevices")]
        [Required]
        public bool ListDevices { get; set; }

        /// <summary>
        /// Defaults to DeviceInfo.xml next to the running assembly.
        /// </summary>
        [Parameter("x", Description = "List the devices in the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");
    }
}
