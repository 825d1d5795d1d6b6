/*
 * Asks the dongle, at its primary GNP address, whether an over-the-air firmware update may start,
 * and turns the returned status byte into precondition status codes.
 * CheckFirmwareUpdatePreconditionsAsync passes the codes from CheckFuotaStartConditionsAsync to a
 * PreconditionStatusBuilder and returns what it builds. The first byte of the reply is read as
 * Conditions bit flags, and each known flag that is set maps to a status code.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    /// <summary>
    /// Bit flags of the start-conditions status byte, and several can be set at once; for example,
    /// 0x05 is BatteryLow plus FuotaConnectionIsActive and yields both the low-battery code and the
    /// busy code.
    /// </summary>
    [Flags]
    public enum Conditions : byte
    {
        None = 0,
        BatteryLow = 1 << 0,
        LinkIsBusy = 1 << 1,
        FuotaConnectionIsActive = 1 << 2
    }

    public class SitelOtaPreconditionChecker : IProtocolPreconditionChecker
    {
        private readonly ILogger logger;
        private readonly IDevice dongle;
        private readonly IOtaDevice otaDevice;

        public SitelOtaPreconditionChecker(ILogger logger, IDevice dongle, IOtaDevice otaDevice)
        {
            this.logger = logger;
            this.dongle = dongle;
            this.otaDevice = otaDevice;
        }

        public async Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            var statusBuilder = new PreconditionStatusBuilder();

            statusBuilder.AddRange(await CheckFuotaStartConditionsAsync());

            return statusBuilder.Build();
        }
        
        private async Task<IReadOnlyList<PreconditionStatusCode>> CheckFuotaStartConditionsAsync()
        {
            var packet = await dongle.ReadAsync(dongle.PrimaryGnpAddress, FWUSubcommand.CHECK_FUOTA_START_CONDITIONS);

            // A zero byte means no flag is set, so no codes are returned.
            if (packet[0] == 0)
            {
                return Array.Empty<PreconditionStatusCode>();
            }

            var statusCodes = new List<PreconditionStatusCode>();
            var conditions = (Conditions)packet[0];

            if (conditions.HasFlag(Conditions.BatteryLow))
            {
                statusCodes.Add(PreconditionStatusCode.PrerequisitesNotOkDevieLowBattery);
            }

            // LinkIsBusy and FuotaConnectionIsActive share one busy code, which is added only once
            // even when both bits are set, as in 0x06.
            if (conditions.HasFlag(Conditions.FuotaConnectionIsActive) || conditions.HasFlag(Conditions.LinkIsBusy))
            {
                statusCodes.Add(PreconditionStatusCode.PrerequisitesNotOkDeviceBusy);
            }

            // This is reached only when the byte is nonzero but has none of the three known bits,
            // as in 0x08. Such a byte is still reported as busy, so it never counts as a pass.
            if (!statusCodes.Any())
            {
                logger.LogError($"OTA firmware update start conditions are not satisfied. Unknown flag in conditions status byte {packet[0]}");
                statusCodes.Add(PreconditionStatusCode.PrerequisitesNotOkDeviceBusy);
            }

            return statusCodes;
        }
    }
}
