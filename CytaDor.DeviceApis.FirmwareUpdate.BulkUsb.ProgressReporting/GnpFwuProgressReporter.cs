/*
 * Relays the device's FWU_PROGRESS events to the stage reporter until the caller cancels or the
 * timeout elapses. A packet wait handle subscribes to those events, and its callback forwards the
 * percentage byte for progress operations 0x01 and 0x02.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Gnp;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting
{
    internal class GnpFwuProgressReporter : ICancellableProgressReporter
    {
        private readonly ILogger logger;
        private readonly IFwuGnpDevice gnpDevice;
        private readonly IStageProgressReporter progressReporter;

        private GnpFwuProgressReporter(ILogger logger, IFwuGnpDevice gnpDevice, IStageProgressReporter progressReporter)
        {
            this.logger = logger;
            this.gnpDevice = gnpDevice;
            this.progressReporter = progressReporter;
        }

        public static ICancellableProgressReporter CreateProgressReporter(ILogger logger, IFwuGnpDevice gnpDevice, IStageProgressReporter progressReporter)
        {
            return new GnpFwuProgressReporter(logger, gnpDevice, progressReporter);
        }

        /// <summary>
        /// Caller cancellation and the timeout both reach the wait through the linked token. The
        /// OperationCanceledException is caught, so callers see normal completion either way, and a
        /// debug line is logged only when the timeout fired without caller cancellation.
        /// </summary>
        public async Task ReportProgressAsync(TimeSpan timeout, CancellationToken token)
        {
            using (var waitHandle = CreateFwuProgressWaitHandle())
            using (var timeoutCts = new CancellationTokenSource())
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
            {
                timeoutCts.CancelAfter(timeout);
                try
                {
                    await waitHandle.Wait(linkedCts.Token);
                    // When the wait ends on its own, this stops the pending timer before the token
                    // sources are disposed.
                    timeoutCts.CancelAfter(Timeout.InfiniteTimeSpan);
                }
                catch (OperationCanceledException)
                {
                    if (timeoutCts.IsCancellationRequested && !token.IsCancellationRequested)
                    {
                        logger.LogDebug($"The operation timed out after {timeout}.");
                    }
                }
            }
        }

        private IPacketWaitHandle CreateFwuProgressWaitHandle()
        {
            return gnpDevice.CreateEventWaitHandle(STATUSSubcommandEx.FWU_PROGRESS,
                    p =>
                    {
                        // Byte 0 is the operation and byte 3 the percentage; packets with other
                        // operations are only logged.
                        var progressOperation = p[0];
                        var progressPercentage = p[3];
                        logger.LogDebug($"FWU_PROGRESS -> {p}");

                        if (progressOperation == 0x01 || progressOperation == 0x02)
                        {
                            // Update progress dialog about what we are doing
                            this.progressReporter.ReportProgress(progressPercentage);
                        }
                        // No progress packet counts as a match, so the wait depends on the linked
                        // token to end.
                        return false;
                    });
        }
    }
}
