using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using ValmeRen;

/// <summary>
/// Opens the attached headsets as telephony devices and hands the first of them to the call
/// controller.
/// </summary>
internal sealed partial class DeviceManager
{
    /// <summary>
    /// The USB scanner's services, through which the device paths the host hands over are matched
    /// to the attached HID devices.
    /// </summary>
    public void Start()
    {
        lock (key)
        {
            _telephonyDevices.Clear();
            SetTelephonyDevice(null);
        }
    }

    public void Stop()
    {
        lock (key)
        {
            SetTelephonyDevice(null);
            _telephonyDevices.ForEach(device => device.Dispose());
            _telephonyDevices.Clear();
        }
    }

    /// <summary>
    /// A headset is composite: the first path is its HID interface, which identifies it. Paths of
    /// devices that cannot be opened as telephony devices are passed over.
    /// </summary>
    public void DeviceAdded(List<string> usbDevicePaths)
    {
        lock (key)
        {
            string path = usbDevicePaths.FirstOrDefault(p => !string.IsNullOrEmpty(p)) ?? string.Empty;
            ITelephonyDevice device = TelephonyDeviceFactory.CreateInstance(path);
            if (device == null)
            {
                Logger.Write("Sametime: no telephony device at " + path);
                return;
            }

            Logger.Write("Sametime: device attached: " + device.Name + ", device path: " + device.UsbDevicePath);
            _telephonyDevices.Add(device);
            if (_telephonyDevice == null)
            {
                SetTelephonyDevice(device);
            }
        }
    }

    public void DeviceRemoved(List<string> usbDevicePaths)
    {
        lock (key)
        {
            ITelephonyDevice removedDevice = _telephonyDevices.FirstOrDefault(device => usbDevicePaths.Contains(device.UsbDevicePath));
            if (removedDevice == null)
            {
                return;
            }

            Logger.Write("Sametime: device detached: " + removedDevice.Name + ", device path: " + removedDevice.UsbDevicePath);
            _telephonyDevices.Remove(removedDevice);
            if (removedDevice == _telephonyDevice)
            {
                // The oldest remaining device takes over.
                SetTelephonyDevice(_telephonyDevices.FirstOrDefault());
            }
            removedDevice.Dispose();
        }
    }

    /// <summary>
    /// Reports the device's name, or an empty text when there is none.
    /// </summary>
    private void SetTelephonyDevice(ITelephonyDevice device)
    {
        _telephonyDevice = device;
        CallController.GetInstance().SetTelephonyDevice(device);
        _telephonyDeviceAction(device == null ? string.Empty : device.Name);
    }
}
