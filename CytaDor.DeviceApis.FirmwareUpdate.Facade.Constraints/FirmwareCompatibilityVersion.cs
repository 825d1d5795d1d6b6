/*
 * Holds the hardware and configuration ids read from a device. When both are zero, the downgrade
 * check allows any version that no constraint covers.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public class FirmwareCompatibilityVersion
    {
        public FirmwareCompatibilityVersion(int hardwareVersion, int configurationVersion)
        {
            HardwareVersion = hardwareVersion;
            ConfigurationVersion = configurationVersion;
        }
        
        public int HardwareVersion { get; }
        public int ConfigurationVersion { get; }
        public bool CompatibleWithAllPreviousVersions => HardwareVersion == 0 && ConfigurationVersion == 0;
    }
}
