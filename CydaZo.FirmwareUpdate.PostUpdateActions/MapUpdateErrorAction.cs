/*
 * Turns a failed firmware update result into a process exit code. Any other result gets no value,
 * so later post-update actions decide. Its apply check returns true unconditionally, so the
 * factory always keeps it.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.ModelBase;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

internal class MapUpdateErrorAction : IPostUpdateAction
{
    public string Name => "Handle Firmware Update Errors";

    public Task<bool> ShouldBeAppliedAfterUpdate()
    {
        return Task.FromResult(true);
    }

    public Task<Option<ExitCode>> Run(FirmwareUpdateResult result)
    {
        // Only error results produce a code. A successful result yields None, and the collection
        // moves on to the next action.
        if (result is FirmwareUpdateError errorResult)
        {
            return Task.FromResult(Option.Some(MapErrorStatusToExitCode(errorResult.Status)));
        }

        return Task.FromResult(Option.None<ExitCode>());
    }

    private static ExitCode MapErrorStatusToExitCode(FirmwareUpdateProgressStatus status)
    {
        // Four statuses have their own exit codes. Every other error status falls back to the
        // generic FirmwareUpdateFailed.
        return status switch
        {
            FirmwareUpdateProgressStatus.HeadSetNotDocked => ExitCode.HeadsetNotDocked,
            FirmwareUpdateProgressStatus.PreconditionsNotSatisfied => ExitCode.PreconditionsNotSatisfied,
            FirmwareUpdateProgressStatus.ReturnToNormalModeTimeout => ExitCode.ReturnToNormalModeTimeout,
            FirmwareUpdateProgressStatus.FailedToDetectUsbMassStorageDevice => ExitCode.FailedToDetectUsbMassStorageDevice,
            _ => ExitCode.FirmwareUpdateFailed
        };
    }
}
