/*
 * A disposable scanner that is started asynchronously and stopped with Stop. It raises added and
 * removed events for USB and HID devices and exposes the devices currently attached.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceScanner : IDisposable
    {
        event EventHandler<UsbDeviceEventArgs> UsbDeviceAdded;

        event EventHandler<UsbDeviceEventArgs> UsbDeviceRemoved;

        event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceAdded;

        event EventHandler<UsbHidDeviceEventArgs> UsbHidDeviceRemoved;

        Task StartAsync();

        Task WaitForStartup();

        void Stop();

        /// <summary>
        /// The monitors read these collections to find devices that are already attached before
        /// waiting on the added events.
        /// </summary>
        DeviceCollection<UsbDeviceInfo> AttachedUsbDevices { get; }

        DeviceCollection<UsbHidDeviceInfo> AttachedHidDevices { get; }
    }
}
