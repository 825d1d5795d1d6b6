/*
 * Checks the headset battery before a USB firmware update and reports a low battery as a missing
 * precondition. The battery status is read over GNP, and a low battery is flagged only while the
 * device is charging and below 10 percent. A device that rejects the status read as an unknown
 * command or subcommand is treated as passing. Any other NACK propagates to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    public class CsrOtaUsbPreconditionChecker : IProtocolPreconditionChecker
    {
        /// <summary>
        /// Strictly below this level fails, and only while charging: 9 fails, 10 passes.
        /// </summary>
        private const int MINIMUM_HS_BATTERY_PERCENTAGE_DURING_CHARGING = 10;

        private readonly ILogger logger;
        private readonly IDevice device;

        public CsrOtaUsbPreconditionChecker(ILogger logger, IDevice device)
        {
            this.logger = logger;
            this.device = device;
        }

        public async Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            PreconditionStatusBuilder missingPreconditions = new PreconditionStatusBuilder();

            IReadOnlyList<PreconditionStatusCode> batteryPreconditions = await CheckBatteryStatusAsync();
            missingPreconditions.AddRange(() => batteryPreconditions);

            return missingPreconditions.Build();
        }

        private async Task<IReadOnlyList<PreconditionStatusCode>> CheckBatteryStatusAsync()
        {
            var statusCodes = new List<PreconditionStatusCode>();

            try
            {
                var batteryStateReply = await device.ReadAsync(device.PrimaryGnpAddress, STATUSSubcommand.HS_BATTERY);
                logger.Log(LogLevel.Debug, $"GNP_STATUS_HS_BATTERY raw reply: {batteryStateReply}");
                var currentBatteryState = new BatteryState(batteryStateReply);

                // Both the level and the charging flag come from the same parsed reply, so one
                // read decides the result.
                if (IsBatteryLevelTooLowForOtaUpdate(currentBatteryState.LocalLevel, currentBatteryState.IsCharging))
                {
                    statusCodes.Add(PreconditionStatusCode.LOCAL_BATTERY_LOW);
                }
            }
            catch (GnpNackException ex)
            {
                // Devices that do not implement the battery query fall through to an empty list,
                // meaning no missing battery precondition.
                if (ex.Nack == NACKSubcommand.UNKNOWN_SUB_CMD ||
                    ex.Nack == NACKSubcommand.UNKNOWN_CMD)
                {
                    logger.Log(LogLevel.Debug, $"GNP_STATUS_HS_BATTERY not supported by device");
                }
                else
                {
                    // Other NACK codes are real failures and are rethrown with their original
                    // stack trace.
                    throw;
                }
            }

            return statusCodes;
        }

        private static bool IsBatteryLevelTooLowForOtaUpdate(int batteryLevel, bool isCharging)
        {
            // When not charging, any level passes. For example, 5 percent while not charging
            // returns false, and 5 percent while charging returns true.
            return isCharging && batteryLevel < MINIMUM_HS_BATTERY_PERCENTAGE_DURING_CHARGING;
        }
    }
}
