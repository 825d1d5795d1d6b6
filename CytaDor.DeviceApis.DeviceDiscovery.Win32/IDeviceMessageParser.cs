/*
 * Turns a device message's lparam into a device instance, if there is one.
 */
using CytaDor.DeviceApis.ModelBase;
using System;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    internal interface IDeviceMessageParser
    {
        Option<DeviceInstance> ParseDeviceInfo(IntPtr lparam);
    }
}
