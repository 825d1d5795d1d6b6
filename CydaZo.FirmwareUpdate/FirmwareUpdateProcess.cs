/*
 * Runs one firmware update and turns the updater's progress events into a single awaited result.
 * RunAsync subscribes to the updater's event, starts the chosen flow, then waits on a completion
 * source that the event handler completes when the updater reports that the update has ended. A
 * timer set to the updater's maximum update timeout cancels that wait, and the cancellation comes
 * out as FirmwareUpdateFailedException. Along the way, progress goes to the progress monitor and
 * the log as Started, Running, Completed or Error. Dispose removes the event subscription, so one
 * instance serves one run and should be disposed after it.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate
{
    internal sealed class FirmwareUpdateProcess : IDisposable
    {
        private readonly ILogger logger;
        private readonly IFirmwareUpdater firmwareUpdater;
        private readonly IProgressMonitor progressMonitor;
        /// <summary>
        /// This is the only link between the event handler and RunAsync. The first TrySet call
        /// wins, so an end event that arrives after the timeout has cancelled the wait cannot
        /// change the outcome.
        /// </summary>
        private readonly TaskCompletionSource<FirmwareUpdateResult> completionSource = new TaskCompletionSource<FirmwareUpdateResult>();

        public FirmwareUpdateProcess(ILogger logger, IFirmwareUpdater firmwareUpdater, IProgressMonitor progressMonitor)
        {
            this.logger = logger;
            this.firmwareUpdater = firmwareUpdater;
            this.progressMonitor = progressMonitor;
        }

        public async Task<FirmwareUpdateResult> RunAsync(UpdateFlow flow)
        {
            // The subscription is made before any start call, so an end event raised while the
            // update is still being started is not lost; in that case the await below returns at
            // once.
            firmwareUpdater.ProgressChanged += ProgressChanged;
            var maxUpdateTimeout = firmwareUpdater.GetMaxUpdateTimeout();
            // The timeout starts counting here, so it covers the start call as well as the wait.
            // The using disposes the token source on every exit path, including the early success
            // return.
            using (var timeoutToken = new CancellationTokenSource(maxUpdateTimeout))
            {
                timeoutToken.Token.Register(() => { completionSource.TrySetCanceled(); });
                progressMonitor.ProgressChanged(0, ProgressState.Started);
                logger.LogDebug("Firmware update started");
                logger.LogDebug($"Maximum update timeout: {maxUpdateTimeout}");
                // TransferOnly needs an IFirmwareTransferer and DeferUpdate needs an
                // IDeferrableStarter; any other flow value runs a normal StartUpdateAsync.
                if (flow == UpdateFlow.TransferOnly)
                {
                    if (firmwareUpdater is IFirmwareTransferer transferer)
                    {
                        await transferer.TransferFirmwareAsync();
                    }
                    else
                    {
                        // For backwards compatibility reasons, return firmware update success when a device does not support transfer.
                        return TransferNotSupportedButReturnOk();
                    }
                }
                else if (flow == UpdateFlow.DeferUpdate)
                {
                    if (firmwareUpdater is IDeferrableStarter starter)
                    {
                        await starter.StartUpdateDeferredAsync();
                    }
                    else
                    {
                        // The monitor has already been told Started, and the exception leaves
                        // RunAsync without a Completed or Error report.
                        throw new DeferUpdateNotSupportedByDeviceException("Deferred update not supported by the device.");
                    }
                }
                else
                {
                    await firmwareUpdater.StartUpdateAsync();
                }

                try
                {
                    logger.LogDebug("Waiting for firmware update to complete");
                    return await completionSource.Task;
                }
                catch (TaskCanceledException)
                {
                    // Awaiting a task that was cancelled through TrySetCanceled throws
                    // TaskCanceledException, and that exception is turned into a timeout failure
                    // here.
                    throw new FirmwareUpdateFailedException("FW update timeout");
                }
            }
        }
        
        /// <summary>
        /// Nothing is transferred and the completion source is never awaited; the monitor jumps
        /// straight to 100% Completed.
        /// </summary>
        private FirmwareUpdateResult TransferNotSupportedButReturnOk()
        {
            logger.LogDebug("Return success immediately, as this firmware updater does not support transfer only");
            progressMonitor.ProgressChanged(percentage: 100, ProgressState.Completed);
            return FirmwareUpdateResult.Ok();
        }

        /// <summary>
        /// While updateEnded is false, each event only reports Running progress. The first event
        /// with updateEnded true decides the result: the Ended status means success, and any other
        /// status means failure.
        /// </summary>
        private void ProgressChanged(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            if (!updateEnded)
            {
                UpdateProgress(percentCompleted, message);
            }
            else
            {
                var result = status == FirmwareUpdateProgressStatus.Ended ? 
                    OnFirmwareUpdateCompleted(percentCompleted) : 
                    OnFirmwareUpdateError(status, message);

                completionSource.TrySetResult(result);
            }
        }

        private FirmwareUpdateResult OnFirmwareUpdateCompleted(int percentCompleted)
        {
            progressMonitor.ProgressChanged(percentCompleted, ProgressState.Completed);
            logger.LogDebug("Firmware update successfully completed");
            return FirmwareUpdateResult.Ok();
        }

        private FirmwareUpdateResult OnFirmwareUpdateError(FirmwareUpdateProgressStatus status, string message)
        {
            // The error is always reported at 100% whatever percentage the device gave. The
            // message goes to standard error as well as to the debug log.
            progressMonitor.ProgressChanged(100, ProgressState.Error);
            var errorMessage = "Firmware update failed with error: " + message;
            logger.LogDebug(errorMessage);
            Console.Error.WriteLine(errorMessage);
            return FirmwareUpdateResult.Failed(status, message);
        }

        private void UpdateProgress(int percentCompleted, string message)
        {
            progressMonitor.ProgressChanged(percentCompleted, ProgressState.Running);
            var progressMessage = $"{percentCompleted}% completed ({message})";
            logger.LogDebug(progressMessage);
        }

        public void Dispose()
        {
            firmwareUpdater.ProgressChanged -= ProgressChanged;
        }
    }
}
