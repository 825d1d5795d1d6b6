/*
 * Pairs a firmware version with a language id, both fixed at construction; neither is checked, so
 * LanguageId may be null, and SendSoftwareVersionAsync then writes only three bytes.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class SoftwareVersion
    {
        public FirmwareVersion FirmwareVersion { get; }
        public LanguageId LanguageId { get; }

        public SoftwareVersion(FirmwareVersion firmwareVersion, LanguageId languageId)
        {
            FirmwareVersion = firmwareVersion;
            LanguageId = languageId;
        }
    }
}
