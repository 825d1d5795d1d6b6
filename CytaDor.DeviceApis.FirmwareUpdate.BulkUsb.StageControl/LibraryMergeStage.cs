/*
 * Waits for the device to finish merging after a system update by racing three outcomes: a
 * simulated progress run bounded by the timeout, a FWU_STATE event whose first byte is 16, and any
 * FWU_PROGRESS event. The attach event is sent only after all three waiters exist, so an early
 * reply is not missed. If the progress run ends first, the stage fails. A state of 16 sets
 * UpdateDone, which lets the caller skip the later stages. A progress event leaves UpdateDone
 * false, so the subsystem update and a second reboot follow.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Gnp;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class LibraryMergeStage : StageBase, IUpdateDoneDetector
    {
        private readonly IFwuGnpDevice fwuGnpDevice;
        private readonly TimeSpan timeout;

        /// <summary>
        /// Stays false unless ExecuteAsync saw FWU_STATE with value 16. The updater reads it
        /// afterwards to decide whether more stages run.
        /// </summary>
        public bool UpdateDone { get; private set; }

        public LibraryMergeStage(ILogger logger, IStageProgressReporter progressReporter, IFwuGnpDevice fwuGnpDevice, TimeSpan timeout)
            : base(logger, progressReporter)
        {
            this.fwuGnpDevice = fwuGnpDevice;
            this.timeout = timeout;
        }

        public async override Task ExecuteAsync()
        {
            using (var cts = new CancellationTokenSource())
            using (var fwuStateDoneWaitHandle = CreateFwuStateDoneWaitHandle())
            using (var subsystemUpdateStartedWaitHandle = CreateSubsystemUpdateStartedWaitHandle())
            {
                logger.LogDebug($"Library merge in progress");
                var progressReporter = FakeProgressReporter.CreateProgressReporter(this.progressReporter);
                var progressTask = progressReporter.ReportProgressAsync(timeout, cts.Token);

                var nextStepTasks = new List<Task>
                {
                    progressTask,
                    fwuStateDoneWaitHandle.Wait(cts.Token),
                    subsystemUpdateStartedWaitHandle.Wait(cts.Token)
                };

                await this.fwuGnpDevice.SendAttachEventAsync();
                // Whichever of the three tasks completes first decides the outcome. The cancel
                // below releases the other waits.
                var finishedTask = await Task.WhenAny(nextStepTasks);

                cts.Cancel(); // No more listening
                await progressTask; // Progress task must acknowledge cancellation

                // The index follows the list order above: 0 is the progress run, 1 is state done,
                // and 2 is the subsystem update having started. Index 2 falls through without
                // setting UpdateDone.
                var finishedIndex = nextStepTasks.IndexOf(finishedTask);

                if (finishedIndex == 0)
                {
                    throw new FirmwareUpdateFailedException("FWU_STATE -> DONE was not received");
                }
                else if (finishedIndex == 1)
                {
                    logger.LogDebug($"FWU_STATE -> DONE received");
                    UpdateDone = true;
                }

                logger.LogDebug($"Library merge completed");
            }
        }

        private IPacketWaitHandle CreateSubsystemUpdateStartedWaitHandle()
        {
            // Every FWU_PROGRESS packet matches, whatever its contents.
            return this.fwuGnpDevice.CreateEventWaitHandle(STATUSSubcommandEx.FWU_PROGRESS, p => true);
        }

        private IPacketWaitHandle CreateFwuStateDoneWaitHandle()
        {
            return this.fwuGnpDevice.CreateEventWaitHandle(STATUSSubcommand.FWU_STATE, p =>
            {
                var fwuState = p[0];
                logger.LogDebug($"FWU_STATE -> {p}");
                // Each FWU_STATE packet is logged. Only one whose first byte equals 16 releases
                // the wait.
                return fwuState == 16;
            });
        }
    }
}
