namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting
{
    /// <summary>
    /// Per-stage progress sink; the final report carries a message and a success flag.
    /// </summary>
    internal interface IStageProgressReporter
    {
        /// <summary>
        /// Reports the progress currently achieved in percent.
        /// </summary>
        void ReportProgress(
            int progress
            );

        /// <summary>
        /// Sends the final progress message. Should be called 100%.
        /// </summary>
        void ReportFinalProgress(string message, bool success);
    }
}
