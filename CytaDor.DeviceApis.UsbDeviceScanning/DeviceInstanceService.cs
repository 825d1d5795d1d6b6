/*
 * Declares a delegate that returns a related device handle through an out parameter, plus a
 * root-device contract.
 */
#nullable enable

using System.Collections.Generic;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    internal delegate int GetRelative(out uint relativeHandle, uint deviceHandle, int flags);

    public interface IDeviceInstanceService
    {
        IReadOnlyList<DeviceInstance> GetRootDevices();
    }
}
