/*
 * Builds the post-update actions for one target device. Four candidates are created in a fixed
 * order and each is asked whether it applies. Those that answer yes go into the resulting
 * collection, keeping that order. The logger, serial number modifier, device awaiter, progress
 * monitor and configuration come from the constructor and are handed to the actions that need
 * them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CydaZo.Helpers;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate.PostUpdateActions;

internal class PostUpdateActionFactory : IPostUpdateActionFactory
{
    private readonly ILogger logger;
    private readonly ICsrSerialNumberModifier serialNumberModifier;
    private readonly IDeviceAwaiter deviceAwaiter;
    private readonly IProgressMonitor progressMonitor;
    private readonly FwuConfiguration fwuConfiguration;

    public PostUpdateActionFactory(
        ILogger logger,
        ICsrSerialNumberModifier serialNumberModifier,
        IDeviceAwaiter deviceAwaiter,
        IProgressMonitor progressMonitor,
        FwuConfiguration fwuConfiguration)
    {
        this.logger = logger;
        this.serialNumberModifier = serialNumberModifier;
        this.deviceAwaiter = deviceAwaiter;
        this.progressMonitor = progressMonitor;
        this.fwuConfiguration = fwuConfiguration;
    }

    public async Task<PostUpdateActionCollection> GetPostUpdateActions(MatchingDevice targetDevice)
    {
        // Order matters because the collection stops at the first action returning an exit code.
        // Error mapping comes first. UpdateStatusMapping, which always returns a code, comes last.
        IPostUpdateAction[] actionsCandidates =
        {
            new MapUpdateErrorAction(),
            GetSerialNumberUpdateAction(targetDevice),
            GetWaitForNormalModelAction(targetDevice),
            new UpdateStatusMapping(targetDevice, fwuConfiguration.TransferOnly)
        };

        List<IPostUpdateAction> relevantActions = new();
        foreach (IPostUpdateAction action in actionsCandidates)
        {
            // Checks are awaited one at a time. Calling them is also what makes the serial number
            // and normal-mode actions capture the device serial number their Run methods later
            // read, so this must happen before Run.
            if (await action.ShouldBeAppliedAfterUpdate())
            {
                relevantActions.Add(action);
            }
        }

        return new PostUpdateActionCollection(relevantActions);
    }

    private IPostUpdateAction GetSerialNumberUpdateAction(MatchingDevice targetDevice)
    {
        return new UpdateCsrSerialNumber(logger, serialNumberModifier, fwuConfiguration, targetDevice);
    }

    private IPostUpdateAction GetWaitForNormalModelAction(MatchingDevice targetDevice)
    {
        return new WaitForDeviceInNormalMode(logger, fwuConfiguration, deviceAwaiter, progressMonitor, targetDevice);
    }
}
