/*
 * Decides whether a CSR OTA device's batteries allow a firmware update and reports each failed
 * condition in a precondition status. Self-powered devices pass without any read. Otherwise the
 * headset battery status is read over GNP and parsed into a BatteryState. The local level is then
 * compared to a fixed threshold, and so is the cradle level when one is reported.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    public class CsrOtaPreconditionChecker : IProtocolPreconditionChecker
    {
        /// <summary>
        /// Levels at or below these limits fail. A local level of 30 fails and 31 passes; a cradle
        /// level of 50 fails and 51 passes.
        /// </summary>
        private const int MINIMUM_HS_BATTERY_PERCENTAGE = 30;
        private const int MINIMUM_CRADLE_BATTERY_PERCENTAGE = 50;

        private readonly ILogger logger;
        private readonly IOtaDevice otaDevice;

        public CsrOtaPreconditionChecker(ILogger logger, IOtaDevice otaDevice)
        {
            this.logger = logger;
            this.otaDevice = otaDevice;
        }

        public async Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            PreconditionStatusBuilder missingPreconditions = new PreconditionStatusBuilder();

            // The read is awaited first, so the lambda given to the builder only hands over the
            // finished list.
            IReadOnlyList<PreconditionStatusCode> batteryPreconditions = await CheckBatteryStatusIDeviceAsync();
            missingPreconditions.AddRange(() => batteryPreconditions);

            return missingPreconditions.Build();
        }

        private async Task<IReadOnlyList<PreconditionStatusCode>> CheckBatteryStatusIDeviceAsync()
        {
            var statusCodes = new List<PreconditionStatusCode>();

            // An empty list means no missing preconditions, so the update may proceed without
            // reading the battery.
            if (otaDevice.IsSelfPowered)
            {
                return statusCodes;
            }

            var batteryStateReply = await otaDevice.ReadAsync(
                otaDevice.PrimaryGnpAddress,
                STATUSSubcommand.HS_BATTERY);
            logger.Log(LogLevel.Debug, $"GNP_STATUS_HS_BATTERY raw reply: {batteryStateReply}");

            var currentBatteryState = new BatteryState(batteryStateReply);
            if (currentBatteryState.LocalLevel <= MINIMUM_HS_BATTERY_PERCENTAGE)
            {
                statusCodes.Add(PreconditionStatusCode.LOCAL_BATTERY_LOW);
            }

            // A missing cradle level is not a failure; only a reported level at or below the limit
            // adds a code.
            if (currentBatteryState.CradleLevel.HasValue)
            {
                if (currentBatteryState.CradleLevel.Value <= MINIMUM_CRADLE_BATTERY_PERCENTAGE)
                {
                    statusCodes.Add(PreconditionStatusCode.OTHER_DEVICE_BATTERY_LOW);
                }
            }

            return statusCodes;
        }
    }
}
