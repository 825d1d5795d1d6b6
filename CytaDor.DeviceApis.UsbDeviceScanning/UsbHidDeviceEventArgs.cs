/*
 * Event data carrying one UsbHidDeviceInfo, which handlers read through a property that is set
 * only in the constructor.
 */
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class UsbHidDeviceEventArgs : EventArgs
    {
        public UsbHidDeviceEventArgs(UsbHidDeviceInfo device)
        {
            Device = device;
        }

        public UsbHidDeviceInfo Device { get; }
    }
}
