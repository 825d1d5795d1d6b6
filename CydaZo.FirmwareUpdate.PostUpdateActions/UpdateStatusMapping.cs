/*
 * Derives an exit code from what the target device needs after an update. Both its apply check and
 * Run produce a result unconditionally, so any run that reaches it ends here.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.ModelBase;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

internal class UpdateStatusMapping : IPostUpdateAction
{
    private readonly MatchingDevice matchingDevice;
    private readonly bool transferOnly;

    public UpdateStatusMapping(
        MatchingDevice matchingDevice,
        bool transferOnly)
    {
        this.matchingDevice = matchingDevice;
        this.transferOnly = transferOnly;
    }

    public string Name => "Map firmware update status";

    public Task<bool> ShouldBeAppliedAfterUpdate()
    {
        return Task.FromResult(true);
    }

    public Task<Option<ExitCode>> Run(FirmwareUpdateResult result)
    {
        return Task.FromResult(Option.Some(GetExitCode()));
    }

    private ExitCode GetExitCode()
    {
        // The cradle check comes first and wins. An OTA device needing both cradle docking and a
        // power cycle gets the cradle code. With transferOnly true, it falls through to the
        // power-cycle check instead.
        if (matchingDevice.TryGetTargetDevice(out IFwuDevice? targetDevice))
        {
            if (targetDevice is IOtaDevice otaDevice &&
                otaDevice.MustBeDockedInCradleAfterFwUpdate &&
                !transferOnly)
            {
                return ExitCode.SuccessButEarbudsMustBePlacedInCradle;
            }
        }

        // If the target device cannot be obtained, both checks are skipped and the result is plain
        // Success.
        if (matchingDevice.TryGetTargetDevice(out targetDevice))
        {
            if (targetDevice.MustBePowerCycledAfterFirmwareUpdate)
            {
                return ExitCode.SuccessButPowerCycleRequired;
            }
        }

        return ExitCode.Success;
    }
}
