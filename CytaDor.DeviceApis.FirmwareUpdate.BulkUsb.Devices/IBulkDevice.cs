using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Devices
{
    internal interface IBulkDevice : IDisposable
    {
        /// <summary>
        /// Sends the file to the device and completes once the device has confirmed it by its MD5
        /// sum; throws when the device reports an error.
        /// </summary>
        Task UpdateAsync(string filePath, CancellationToken token);
    }
}
