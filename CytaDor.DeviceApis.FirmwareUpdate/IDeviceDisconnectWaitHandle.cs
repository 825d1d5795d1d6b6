/*
 * Internal disposable handle whose WaitAsync task is awaited for a device disconnect.
 */
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    interface IDeviceDisconnectWaitHandle : IDisposable
    {
        Task WaitAsync();
    }
}
