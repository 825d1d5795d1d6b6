/*
 * Runs the system or subsystem update step. It sends an attach event, pauses one second and
 * subscribes to FWU_STATE and FWU_PROGRESS events, and when sendStartUpdate is true it then sends
 * the start command. It then waits for whichever comes first: the progress reporter ending, reboot
 * start, failure or done. Failure and done throw FirmwareUpdateFailedException, while reboot start
 * or the progress reporter ending returns normally. The index helper methods rely on the order of
 * the task list.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class SystemUpdateStage : StageBase
    {
        private readonly IFwuGnpDevice fwuGnpDevice;
        private readonly TimeSpan timeout;
        /// <summary>
        /// When true the stage sends the start command itself and texts say System; when false it
        /// only listens and texts say Subsystem.
        /// </summary>
        private readonly bool sendStartUpdate;

        public SystemUpdateStage(ILogger logger, IStageProgressReporter progressReporter, IFwuGnpDevice fwuGnpDevice, TimeSpan timeout, bool sendStartUpdate)
            : base(logger, progressReporter)
        {
            this.fwuGnpDevice = fwuGnpDevice;
            this.timeout = timeout;
            this.sendStartUpdate = sendStartUpdate;
        }

        public override async Task ExecuteAsync()
        {
            await fwuGnpDevice.SendAttachEventAsync();
            await Task.Delay(TimeSpan.FromSeconds(1));

            using (var cts = new CancellationTokenSource())
            using (var fwuStateRebootStartWaitHandle = CreateFwuStateRebootStartWaitHandle()) // device is doing system reboot (only if sendStartUpdate == true)
            using (var fwuStateFwuFailedWaitHandle = CreateFwuStateFwuFailedWaitHandle()) // device has failed in updating system
            using (var fwuStateDoneWaitHandle = CreateFwuStateDoneWaitHandle()) // device is trying to update, but software is already updated or new version is older than installed one.
            {
                var systemString = sendStartUpdate ? "System" : "Subsystem";

                var progressReporterTask = GnpFwuProgressReporter.CreateProgressReporter(logger, fwuGnpDevice, progressReporter);
                // The timeout bounds the whole wait, since the progress task ends when it expires
                // and WhenAny then picks index 0.
                var progressTask = progressReporterTask.ReportProgressAsync(timeout, cts.Token);

                var nextStepTasks = new List<Task>
                {
                    progressTask,
                    // Se till att prenumerationen på fwuStateRebootStartWaitHandle är klar innan vi sätter igång uppdateringen
                    fwuStateRebootStartWaitHandle.Wait(cts.Token),
                    fwuStateFwuFailedWaitHandle.Wait(cts.Token),
                    fwuStateDoneWaitHandle.Wait(cts.Token),
                };

                if (sendStartUpdate)
                {
                    await fwuGnpDevice.SendStartUpgradeAsync();
                }

                logger.LogDebug(systemString + " update started");
                // Index 0 is the progress task, 1 reboot start, 2 failure and 3 done, in list
                // order.
                var nextStepTask = await Task.WhenAny(nextStepTasks);
                int taskIndex = nextStepTasks.IndexOf(nextStepTask);
                // A state event wins before the progress task ends, so that task is cancelled and
                // awaited before the handles are disposed.
                if (ProgressTaskIsStillRunning(taskIndex))
                {
                    cts.Cancel();
                    await progressTask;
                }
                // Index 0 (progress ended) and index 1 (reboot start) fall through to the
                // completed log without an exception.
                if (FwuFailedEventDetected(taskIndex))
                {
                    throw new FirmwareUpdateFailedException($"{systemString} update failed");
                }
                else if (FwuDoneEventDetected(taskIndex))
                {
                    throw new FirmwareUpdateFailedException("Firmware is already up to date");
                }

                logger.LogDebug(systemString + " update completed");
            }
        }

        /// <summary>
        /// The predicate is true only for state 0x1A, and it logs every FWU_STATE packet it sees,
        /// which the other two state handles do not.
        /// </summary>
        private IPacketWaitHandle CreateFwuStateRebootStartWaitHandle()
        {
            // MDS is doing a reboot, this is the last message from MDS before reboot
            return fwuGnpDevice.CreateEventWaitHandle(STATUSSubcommand.FWU_STATE,
                    p =>
                    {
                        var state = p[0];
                        logger.LogDebug($"FWU_STATE -> {p}");
                        return state == 0x1A;
                    });
        }

        /// <summary>
        /// The predicate is true only for state 0x14.
        /// </summary>
        private IPacketWaitHandle CreateFwuStateFwuFailedWaitHandle()
        {
            // MDS failed to download or update device
            return fwuGnpDevice.CreateEventWaitHandle(STATUSSubcommand.FWU_STATE,
                    p =>
                    {
                        var state = p[0];
                        return state == 0x14;
                    });
        }

        /// <summary>
        /// The predicate is true only for state 0x10.
        /// </summary>
        private IPacketWaitHandle CreateFwuStateDoneWaitHandle()
        {
            // MDS is already updated, there is no newer system to download. Exit.
            return fwuGnpDevice.CreateEventWaitHandle(STATUSSubcommand.FWU_STATE,
                    p =>
                    {
                        var state = p[0];
                        return state == 0x10;
                    });
        }

        /// <summary>
        /// Any index other than 0 means the progress task did not win and is still running.
        /// </summary>
        private static bool ProgressTaskIsStillRunning(int taskIndex)
        {
            return taskIndex != 0;
        }

        private static bool FwuFailedEventDetected(int taskIndex)
        {
            return taskIndex == 2;
        }

        private static bool FwuDoneEventDetected(int taskIndex)
        {
            return taskIndex == 3;
        }
    }
}
