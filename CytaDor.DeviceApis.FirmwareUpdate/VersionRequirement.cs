/*
 * Holds two integers that GetVersionRequirementAsync reads from the first two reply bytes, so each
 * is 0 to 255 there.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class VersionRequirement
    {
        public VersionRequirement(int hardwareVersion, int configurationVersion)
        {
            HardwareVersion = hardwareVersion;
            ConfigurationVersion = configurationVersion;
        }

        public int HardwareVersion { get; }
        public int ConfigurationVersion { get; }
    }
}
