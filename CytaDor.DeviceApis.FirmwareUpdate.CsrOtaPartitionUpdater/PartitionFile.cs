/*
 * Holds one partition image as an immutable record: the path FirmwareFile.LoadFrom reads, the
 * version and language written to the device after transfer, and an optional partition number.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class PartitionFile
    {
        public PartitionFile(string fileName, FirmwareVersion version, LanguageId languageId, int? partition = null)
        {
            Filename = fileName;
            Version = version;
            LanguageId = languageId;
            // When this is null, Partition sends no partition selection.
            Partition = partition;
        }

        public string Filename { get; }
        public FirmwareVersion Version { get; }
        public LanguageId LanguageId { get; }
        public int? Partition { get; }
    }
}
