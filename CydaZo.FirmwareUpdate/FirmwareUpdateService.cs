/*
 * Finds the device matching the command-line query and returns DeviceBusy if it is busy. Otherwise
 * it hands the device to one of three updaters while system sleep is prevented. The kind of
 * matching device picks the updater. Each updater factory is invoked on every upgrade to obtain
 * the updater it uses.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CydaZo.Helpers;
using Microsoft.Extensions.Logging;
using NLog;
using System.Threading.Tasks;

namespace CydaZo.FirmwareUpdate
{
    public class FirmwareUpdateService
    {
        private readonly Func<IPanaCastFirmwareUpdater> panaCastUpdaterFactory;
        private readonly Func<IReachFirmwareUpdater> reachUpdaterFactory;
        private readonly Func<IFirmwareUpdaterProcess> fenlarioUpdaterFactory;
        private readonly Matching.ICommandLineQueryDeviceMatcher deviceMatcher;

        public FirmwareUpdateService(
            Func<IPanaCastFirmwareUpdater> panaCastUpdaterFactory,
            Func<IReachFirmwareUpdater> reachUpdaterFactory,
            Func<IFirmwareUpdaterProcess> fenlarioUpdaterFactory,
            Matching.ICommandLineQueryDeviceMatcher deviceMatcher)
        {
            this.panaCastUpdaterFactory = panaCastUpdaterFactory;
            this.reachUpdaterFactory = reachUpdaterFactory;
            this.fenlarioUpdaterFactory = fenlarioUpdaterFactory;
            this.deviceMatcher = deviceMatcher;
        }

        public async Task<ExitCode> PerformUpgradeAsync()
        {
            MatchingDevice matchingDevice = await deviceMatcher.GetMatchingDeviceAsync();

            // The busy check runs before the sleep-prevention scope, so a busy device returns
            // without ever entering that scope.
            if (await matchingDevice.IsBusyAsync())
            {
                return ExitCode.DeviceBusy;
            }

            // The scope is disposed when any branch returns, after its awaited update has
            // finished, so sleep prevention covers exactly the update.
            using (new PreventSystemSleepScope())
            {
                if (matchingDevice is PanaCastMatchingDevice panaCastMatchingDevice)
                {
                    PanaCastDevice device = new PanaCastDevice(panaCastMatchingDevice.SerialNumber);

                    // This updater has a synchronous API, so this branch blocks the calling thread
                    // until the update finishes.
                    return panaCastUpdaterFactory.Invoke().PerformUpgrade(device);
                }

                if (matchingDevice is ReachMatchingDevice reachMatchingDevice)
                {
                    ReachDevice device = new ReachDevice(matchingDevice.VendorId, matchingDevice.ProductId, reachMatchingDevice.SerialNumber);

                    return await reachUpdaterFactory.Invoke().PerformUpgradeAsync(device);
                }

                // A matching device that is neither PanaCast nor Reach goes to the general updater
                // process, which receives the MatchingDevice itself.
                return await fenlarioUpdaterFactory.Invoke().PerformUpgradeAsync(matchingDevice);
            }
        }
    }
}
