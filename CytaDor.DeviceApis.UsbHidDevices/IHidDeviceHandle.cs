/*
 * Disposable handle moving raw HID reports as byte arrays: feature reports are got or set with a
 * bool result, output reports are written either way, and input reports are read asynchronously.
 */
using CytaDor.DeviceApis.ModelBase;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    internal interface IHidDeviceHandle: IDisposable
    {
        bool GetFeatureReport(byte[] buffer);
        bool SetFeatureReport(byte[] buffer);
        
		Task<Option<byte[]>> ReadInputReportAsync(int reportSize, CancellationToken token);
        void WriteOutputReport(byte[] buffer);
        Task WriteOutputReportAsync(byte[] buffer, CancellationToken token);
    }
}
