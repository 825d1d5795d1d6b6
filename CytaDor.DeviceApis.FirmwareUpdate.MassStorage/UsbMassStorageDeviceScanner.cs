using System;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.MassStorage
{
    /// <summary>
    /// Finds the drive that a USB device presents when it switches to mass storage mode.
    /// </summary>
    public static class UsbMassStorageDeviceScanner
    {
        /// <summary>
        /// GUID_DEVINTERFACE_VOLUME: the interface every mounted volume exposes.
        /// </summary>
        private static readonly DeviceInterfaceClass Volume =
            new DeviceInterfaceClass(new Guid("53F5630D-B6BF-11D0-94F2-00A0C91EFB8B"));

        /// <summary>
        /// The mounted volume that belongs to the USB device with the given serial number (the
        /// device that is an ancestor of the volume in the device tree), or null when none is
        /// attached.
        /// </summary>
        public static IMassStorageDevice Scan(string serialNumber)
        {
            using (var volumes = new DeviceInstanceSearcher().FindAll(Volume))
            {
                foreach (var volume in volumes.GetInterfacesInSet(Volume))
                {
                    if (!volume.DeviceInstance.GetSelfAndAncestors()
                            .Select(instance => instance.InstanceId)
                            .OfType<UsbDeviceInstanceId>()
                            .Any(id => string.Equals(id.SerialNumber?.Value, serialNumber, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    var rootDirectory = VolumeNativeMethods.GetMountPoint(volume.DevicePath);
                    if (rootDirectory != null)
                    {
                        return new UsbMassStorageDevice(rootDirectory);
                    }
                }
            }

            return null;
        }
    }
}
