/*
 * Declares a disposable enumerator that yields device interface details as a sequence.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IDeviceInterfaceEnumerator : IDisposable
    {
        IEnumerable<DeviceInterfaceDetail> GetDeviceInterfaces();
    }
}
