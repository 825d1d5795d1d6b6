/*
 * Reads the firmware version of, and updates firmware on, a device chosen by serial number, taking
 * the new firmware from a file path.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast
{
    public interface IPanaCastFwUpdater : IDisposable
    {
        Version GetFirmwareVersion(SerialNumber serialNumber);
        void UpdateFirmware(SerialNumber serialNumber, string firmwarePath);
    }
}
