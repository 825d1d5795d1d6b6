/*
 * Gives one view of a device to update, however it is reached; the USB, OTA and recovery wrappers
 * each fill it in differently. BuildVectorValidator reads IsRecovery, FirmwareVersion and
 * HasGnProtocolSupport and calls IsFirmwareVersionAllowed to decide whether a downgrade may
 * proceed.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade
{
    public interface IUpdateableDevice : IDisposable
    {
        String Name { get; }
        ProductId FirmwareUpdateModeProductId { get; }
        bool MustBeDockedInCradleAfterFwUpdate { get; }
        bool MustBePowerCycledAfterFirmwareUpdate { get; }
        bool OtaUpdate { get; }
        bool UsbOtaUpdate { get; }

        bool HasGnProtocolSupport { get; }
        SerialNumber GetSerialNumber();
        FirmwareVersion FirmwareVersion { get; }
        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }
        byte GnpAddress { get; }
        bool IsRecovery { get; }
        /// <summary>
        /// Implementations pass their own device and OTA flag into FwVersionConstraints, while the
        /// recovery wrapper allows any version.
        /// </summary>
        bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion);
        bool IsCurrentFwVersionBelowRequiredMinimumForUpdate();
    }
}
