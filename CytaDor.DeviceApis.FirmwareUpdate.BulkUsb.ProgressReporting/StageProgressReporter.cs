/*
 * Maps a stage-local percentage onto overall firmware update progress. It uses the current stage's
 * weight and offset from the stage info reader and also reports the final success or failure.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting
{
    internal class StageProgressReporter : IStageProgressReporter
    {
        private readonly ProgressReporter progressReporter;
        private readonly StageControl.IStageProgressInfoReader infoReader;

        public StageProgressReporter(ProgressReporter progressReporter, StageControl.IStageProgressInfoReader infoReader)
        {
            this.progressReporter = progressReporter;
            this.infoReader = infoReader;
        }

        public void ReportProgress(int progress)
        {
            ReportWeightedProgress(progress);
        }

        /// <summary>
        /// Input is clamped to 0..100 and scaled by the weight, rounding halves away from zero.
        /// With weight 30 and 45%, the result 13.5 rounds to 14, and an offset of 40 gives a
        /// reported 54.
        /// </summary>
        private void ReportWeightedProgress(int progress)
        {
            if (progress < 0)
            {
                progress = 0;
            }
            if (progress > 100)
            {
                progress = 100;
            }

            // Stage and offset are read on every call, so reports follow whichever stage is
            // current.
            var stage = infoReader.StageProgress;

            var totalSteps = 100.0m;
            var weightedProgress = Convert.ToDecimal(stage.Weight) * progress / totalSteps;
            var roundedWeightedProgress = (int)Math.Round(weightedProgress, MidpointRounding.AwayFromZero);

            var offset = infoReader.GetCurrentOffset();

            progressReporter.Progress(offset + roundedWeightedProgress, FirmwareUpdateProgressStatus.UpgradeSystem, false, stage.Info);

        }

        /// <summary>
        /// Success reports 100 with the completed status and the finished flag; failure goes
        /// through Error instead of Progress.
        /// </summary>
        public void ReportFinalProgress(string message, bool success)
        {
            if (success)
            {
                this.progressReporter.Progress(100, FirmwareUpdateProgressStatus.InstallCompleted, true, message);
            }
            else
            {
                this.progressReporter.Error(FirmwareUpdateProgressStatus.UpdateFailed, message);
            }
        }
    }
}
