/*
 * A disposable handle whose WaitAsync yields a value of type T.
 */
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    internal interface IDeviceWaitHandle<T>: IDisposable
    {
        Task<T> WaitAsync();
    }
}
