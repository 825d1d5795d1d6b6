/*
 * Contract of a full firmware updater. It reports progress through an event, checks preconditions
 * and exposes the file, device and build vector versions. It also takes language and region
 * settings and option flags, starts the update, gives a maximum update timeout, and is disposable.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFirmwareUpdater : IDisposable
    {
        event FirmwareUpdateProgressHandler ProgressChanged;
        Task<PreconditionStatusCode> GetPreconditionStatusAsync();
        FirmwareVersion FirmwareFileVersion { get; }
        FirmwareVersion DeviceFirmwareVersion { get; }
        LanguageId LanguageCode { get; set; }
        RegionId LanguagePackRegion { get; set; }
        RegionId TunePackRegion { get; set; }
        FirmwareBuildVector BuildVectorInfo { get; }
        bool IsFirmwareUpToDate { get; }
        bool SkipSubtargetUpdateIfUpToDate { get; set; }
        bool CreateLogFile { get; set; }
        bool AllowNoDockedHeadset { get; set; }

        Task StartUpdateAsync();
        TimeSpan GetMaxUpdateTimeout();
    }
}
