/*
 * After an update, appends the firmware version to the serial number of a USB target device. The
 * apply check rejects the configurations and device kinds it lists and records the device serial
 * number. Run then passes that serial number and the DFU product id to the serial number modifier.
 * Run therefore depends on a prior true result from the apply check.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.ModelBase;
using CydaZo.Helpers;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

internal class UpdateCsrSerialNumber : IPostUpdateAction
{
    private readonly ILogger logger;
    private readonly ICsrSerialNumberModifier serialNumberModifier;
    private readonly FwuConfiguration fwuConfiguration;
    private readonly MatchingDevice targetDevice;
    private SerialNumber? trackedDeviceSerialNumber;

    public UpdateCsrSerialNumber(
        ILogger logger,
        ICsrSerialNumberModifier serialNumberModifier,
        FwuConfiguration fwuConfiguration,
        MatchingDevice targetDevice)
    {
        this.logger = logger;
        this.serialNumberModifier = serialNumberModifier;
        this.fwuConfiguration = fwuConfiguration;
        this.targetDevice = targetDevice;
    }

    public string Name => "Update CSR device serial number";

    public Task<bool> ShouldBeAppliedAfterUpdate()
    {
        // Skipped when the configuration asks to skip the serial number update, to transfer only,
        // or to defer the update. Also skipped when the primary update protocol is not USB or the
        // device is not a UsbMatchingDevice.
        if (fwuConfiguration.SkipSerialNumberUpdate ||
            fwuConfiguration.TransferOnly ||
            fwuConfiguration.DeferUpdate ||
            targetDevice.PrimaryFirmwareUpdateProtocolId != FirmwareUpdateProtocolId.Usb ||
            targetDevice is not UsbMatchingDevice)
        {
            return Task.FromResult(false);
        }

        // Stored here and read in Run. The null-forgiving operator there relies on this assignment
        // having happened.
        trackedDeviceSerialNumber = targetDevice.SerialNumber;
        return Task.FromResult(true);
    }

    public async Task<Option<ExitCode>> Run(FirmwareUpdateResult result)
    {
        try
        {
            logger.LogDebug("Preparing update of serial number");
            await serialNumberModifier.AppendFirmwareVersionToSerialNumber(trackedDeviceSerialNumber!, targetDevice.DfuProductId);
            // A successful change still reports that a power cycle is required. The failure path
            // also returns a value, so no action after this one runs once it does.
            return Option.Some(ExitCode.SuccessButPowerCycleRequired);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Serial number update failed.");
            // Any exception is logged and turned into a success code marking the serial number
            // failure, instead of being rethrown.
            return Option.Some(ExitCode.SuccessButSerialNumberUpdateFailed);
        }
    }
}
