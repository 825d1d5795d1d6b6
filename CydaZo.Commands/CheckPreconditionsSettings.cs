/*
 * Holds the parsed options for the precondition check. It exposes them through several
 * configuration interfaces, so code that takes those interfaces can read device-info, matching,
 * discovery, logging and firmware settings from one object. The check command reads only Protocol,
 * FirmwareFile, OutputFormat and FirmwareConfiguration. The other members are parsed the same way
 * and are reached through the implemented interfaces.
 */
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using FirmwareUpdateInfo = CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CydaZo.Configuration;
using CydaZo.Output;
using System.IO;
using System.Reflection;

namespace CydaZo.Commands
{
    public class CheckPreconditionsSettings
        : FirmwareUpdateInfo.IDeviceInfoConfiguration,
        IDeviceMatchConfiguration,
        IDeviceDiscoveryConfiguration,
        ILogConfiguration,
        IFirmwareConfiguration
    {
        /// <summary>
        /// This sentinel is the default for Protocol. The command compares against it to tell that
        /// no protocol option was given and maps that case to null.
        /// </summary>
        public const FirmwareUpdateProtocolId NoProtocolSpecified = (FirmwareUpdateProtocolId)(-1);

        /// <summary>
        /// This required switch marks the check-preconditions option set; the check command never
        /// reads its value.
        /// </summary>
        [Switch("check-preconditions")]
        [Required]
        public bool ListDevices { get; set; }

        [Parameter("firmwareZip", Description = "Firmware zip filename")]
        public string FirmwareFile { get; set; }

        [Parameter("format", Description = "Output Format")]
        public OutputFormat OutputFormat { get; set; }

        [ParameterGroup(Description = "Device Identification")]
        public DeviceIdentificationSettings DeviceIdentificationSettings { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }

        [ParameterGroup(Description = "Firmware Configuration")]
        public FirmwareConfiguration FirmwareConfiguration { get; set; }

        [ParameterGroup(Description = "Device Discovery")]
        public DeviceDiscoveryConfiguration DeviceDiscovery { get; set; }

        [Parameter("x", Description = "List the attached devices that match "
                                      + "an entry in the specified DeviceInfo.xml file")]
        public string DeviceInfoXmlFilename { get; set; } = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, "DeviceInfo.xml");

        [Parameter("protocol", Description = "Request specified firmware update protocol")]
        public FirmwareUpdateProtocolId Protocol { get; set; } = NoProtocolSpecified;

        /// <summary>
        /// The check takes no constraints file option; null means none is configured.
        /// </summary>
        public string FwVersionConstraintsXmlFilename => null;
    }
}
