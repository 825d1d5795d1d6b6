/*
 * Waits for the updated device to reappear in normal mode with the same serial number. The apply
 * check excludes several configurations and device kinds and captures that serial number. Run
 * pauses briefly, then waits through the device awaiter for up to 100 seconds, and turns a timeout
 * into an exit code. Otherwise it returns no value, leaving the final code to the status mapping
 * action that follows it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

internal class WaitForDeviceInNormalMode : IPostUpdateAction
{
    private readonly ILogger logger;
    private readonly FwuConfiguration fwuConfiguration;
    private readonly IDeviceAwaiter deviceAwaiter;
    private readonly IProgressMonitor progressMonitor;
    private readonly MatchingDevice targetDevice;

    private SerialNumber? trackedDeviceSerialNumber;

    public WaitForDeviceInNormalMode(
        ILogger logger,
        FwuConfiguration fwuConfiguration,
        IDeviceAwaiter deviceAwaiter,
        IProgressMonitor progressMonitor,
        MatchingDevice targetDevice)
    {
        this.logger = logger;
        this.fwuConfiguration = fwuConfiguration;
        this.deviceAwaiter = deviceAwaiter;
        this.progressMonitor = progressMonitor;
        this.targetDevice = targetDevice;
    }

    public string Name => "Wait for return to normal mode";

    public Task<bool> ShouldBeAppliedAfterUpdate()
    {
        // Skipped for transfer-only or deferred updates, devices that must go into a cradle, and
        // RecoverableMatchingDevice targets. Also skipped when either configured product id list
        // contains 0x1060.
        if (fwuConfiguration.TransferOnly ||
            fwuConfiguration.DeferUpdate ||
            MustBeDockedInCradleAfterFwUpdate ||
            targetDevice is RecoverableMatchingDevice ||
            IsCphAdvance)
        {
            return Task.FromResult(false);
        }

        // Reading SerialNumber can throw. The exception is logged and the action is dropped,
        // rather than letting it end the whole post-update step.
        try
        {
            trackedDeviceSerialNumber = targetDevice.SerialNumber;
            return Task.FromResult(true);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Could not read device serial number");
            return Task.FromResult(false);
        }
    }

    private bool MustBeDockedInCradleAfterFwUpdate
    {
        get
        {
            // Returns false when no target device can be resolved or when it is not an IOtaDevice.
            if (targetDevice.TryGetTargetDevice(out IFwuDevice? device))
            {
                if (device is IOtaDevice otaDevice)
                {
                    return otaDevice.MustBeDockedInCradleAfterFwUpdate;
                }
            }

            return false;
        }
    }

    private bool IsCphAdvance
    {
        get
        {
            return fwuConfiguration.DfuProductIds.Contains(0x1060) ||
                   fwuConfiguration.ProductIds.Contains(0x1060);
        }
    }

    public async Task<Option<ExitCode>> Run(FirmwareUpdateResult result)
    {
        // Only IGnpDevice targets are waited for, because the serial number is read at the
        // device's primary GNP address.
        if (targetDevice.TryGetTargetDevice(out IFwuDevice? device) && device is IGnpDevice gnpDevice)
        {
            await WaitForDeviceToDisconnect();

            string message = $"Waiting for device (SN: {trackedDeviceSerialNumber}) to return to normal mode...";

            logger.LogDebug(message);
            try
            {
                // A candidate device is accepted only when the serial number it reports at the
                // primary GNP address compares equal, using ==, to the one captured in the apply
                // check.
                await deviceAwaiter.WaitForDeviceInNormalModeAsync(
                    async d => trackedDeviceSerialNumber == await d.GetSerialNumberAsync(gnpDevice.PrimaryGnpAddress),
                    maxWait: TimeSpan.FromSeconds(100));
            }
            catch (TimeoutException e)
            {
                // Progress is set to 100 in the Error state before the timeout code is returned,
                // so the reported progress ends as a failure.
                progressMonitor.ProgressChanged(100, ProgressState.Error);
                logger.LogDebug(e, "Return to normal mode timeout");
                return Option.Some(ExitCode.ReturnToNormalModeTimeout);
            }

            // Returning None after a successful wait lets UpdateStatusMapping choose the code.
            return Option.None<ExitCode>();
        }

        // Reached when the target device cannot be resolved or is not an IGnpDevice. No waiting is
        // done and no code is returned.
        logger.LogWarning("Device does not support the GN protocol. The post update action should not be applied.");
        return Option.None<ExitCode>();
    }

    private static Task WaitForDeviceToDisconnect()
    {
        return Task.Delay(TimeSpan.FromSeconds(5));
    }
}
