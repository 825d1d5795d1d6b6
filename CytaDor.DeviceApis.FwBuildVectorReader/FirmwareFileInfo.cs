/*
 * Holds the values read for one file entry of info.xml before they become a FirmwareFile. The
 * reader sets a nullable int only when its element was present, so null means absent.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    internal class FirmwareFileInfo
    {
        public ContentID ContentId { get; set; }
        public TargetID TargetId { get; set; }
        public SubtargetID SubtargetId { get; set; }
        public string TargetName { get; set; }
        public string SubtargetName { get; set; }
        public FirmwareVersion Version { get; set; }
        public string Filename { get; set; }
        public int? Partition { get; set; }
        public int? RegionId { get; set; }
        public int? LanguageId { get; set; }
        public string LanguageName { get; set; }
        public int? TargetGnpAddress { get; set; }
        public int? SitelHidFwuTargetId { get; set; }
        public int? UpdateOrder { get; set; }
    }
}
