/*
 * Declares the options for clearing device firmware update info. The required clearupdateinfo
 * switch marks this option set, and logging settings are exposed through ILogConfiguration.
 */
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public class ClearDeviceFirmwareUpdateInfoCommandSettings : ILogConfiguration
    {
        [Switch("clearupdateinfo", Description = "Remove all added device firmware update info.")]
        [Required]
        public bool ClearUpdateInfo { get; set; }

        [ParameterGroup(Description = "Logging")]
        public LogSettings LogSettings { get; set; }
    }
}
