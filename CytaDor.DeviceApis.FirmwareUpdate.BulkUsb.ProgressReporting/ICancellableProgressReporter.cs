/*
 * Declares one awaitable progress report that takes both a timeout and a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting
{
    internal interface ICancellableProgressReporter
    {
        Task ReportProgressAsync(TimeSpan timeout, CancellationToken token);
    }
}
