/*
 * Event data pairing a UsbDeviceInstanceId with its DeviceInstance, both read-only once
 * constructed.
 */
using System;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class UsbInstanceEventArgs : EventArgs
    {
        public UsbInstanceEventArgs(UsbDeviceInstanceId instanceId, DeviceInstance instance)
        {
            InstanceId = instanceId;
            // Only the instance is null-checked, throwing ArgumentNullException; instanceId is
            // stored as given.
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        }

        public UsbDeviceInstanceId InstanceId { get; }
        public DeviceInstance Instance { get; }
    }
}
