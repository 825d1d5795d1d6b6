/*
 * Switches a desk hub into DFU mode and returns the device that reappears in that mode.
 * SetHubInDfuModeAsync writes the firmware-update subcommand to the DESK_HUB address of the given
 * device. It then waits through the device awaiter, for at most ten seconds, for a DFU-mode device
 * whose firmware-update product id is Link950.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.LanvaRen;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class HubService : IHubService
    {
        private readonly ILogger<HubService> logger;
        private readonly IDeviceAwaiter deviceAwaiter;

        public HubService(ILogger<HubService> logger, IDeviceAwaiter deviceAwaiter)
        {
            this.logger = logger;
            this.deviceAwaiter = deviceAwaiter;
        }

        public async Task<IRecoverableDevice> SetHubInDfuModeAsync(IDevice fwuDevice)
        {
            var message = $"Setting hub {fwuDevice.DeviceInstanceId} in DFU mode";
            logger.LogDebug(message);
            await fwuDevice.WriteAsync(Address.DESK_HUB, DFUSubcommand.FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING);

            message = $"Waiting for hub {fwuDevice.DeviceInstanceId} to be in DFU mode";
            logger.LogDebug(message);
            try
            {
                return await deviceAwaiter.WaitForDeviceInDfuModeWithProductId(DfuProductId.Link950, TimeSpan.FromSeconds(10));
            }
            catch (TimeoutException)
            {
                // A timeout becomes FailedToStartUpdateException, so callers see a failed update
                // start; any other exception from the wait passes through unchanged.
                throw new FailedToStartUpdateException("Hub was not detected in DFU mode");
            }
        }
    }
}
