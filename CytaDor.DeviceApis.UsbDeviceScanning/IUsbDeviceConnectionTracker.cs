/*
 * Raises events as USB instances are added or removed once started, can watch a HID device for
 * unplugging, and reports whether an instance id is present.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceConnectionTracker : IDisposable
    {
        event EventHandler<UsbInstanceEventArgs>? UsbDeviceAdded;

        event EventHandler<UsbInstanceEventArgs>? UsbDeviceRemoved;

        void Start();

        void TrackDeviceUnplugging(UsbHidDeviceInfo hidDevice);

        bool IsPresent(UsbDeviceInstanceId usbId);
    }
}
