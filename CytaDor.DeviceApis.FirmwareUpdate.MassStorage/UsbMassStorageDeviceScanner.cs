using System;
using System.IO;
using System.Linq;

namespace CytaDor.DeviceApis.FirmwareUpdate.MassStorage
{
    /// <summary>
    /// Finds the drive that a USB device presents when it switches to mass storage mode.
    /// </summary>
    public static class UsbMassStorageDeviceScanner
    {
        /// <summary>
        /// The ready removable drive whose volume label is the device's serial number, or null
        /// when none is attached.
        /// </summary>
        public static IMassStorageDevice Scan(string serialNumber)
        {
            var drive = DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .FirstOrDefault(d => string.Equals(d.VolumeLabel, serialNumber, StringComparison.OrdinalIgnoreCase));

            return drive == null ? null : new UsbMassStorageDevice(drive.RootDirectory.FullName);
        }
    }
}
