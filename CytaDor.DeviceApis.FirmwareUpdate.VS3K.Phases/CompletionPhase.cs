namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
    using System.Threading.Tasks;

    /// <summary>
    /// Final phase that reports completion of the firmware update.
    /// </summary>
    public class CompletionPhase : IFirmwareUpdatePhase
    {
        public Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
        {
            // Reports success unconditionally; it does not look at bank validation results in the
            // context.
            context.ReportProgress(currentPhase, totalPhases, "Firmware update completed", "All phases completed successfully");
            return Task.CompletedTask;
        }
    }
}
