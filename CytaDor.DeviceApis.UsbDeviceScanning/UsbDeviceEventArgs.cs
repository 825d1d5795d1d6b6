/*
 * Event data holding the UsbDeviceInfo of a device a scanner added or removed.
 */
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class UsbDeviceEventArgs : EventArgs
    {
        public UsbDeviceEventArgs(UsbDeviceInfo device)
        {
            Device = device;
        }

        public UsbDeviceInfo Device { get; }
    }
}
