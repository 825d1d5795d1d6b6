/*
 * Decides whether a missing docked headset blocks a firmware update. The check passes at once when
 * the device has no dockable headset or when the checker was built with allowNoDockedHeadset.
 * Otherwise it probes the cradle and fails with PrerequisitesNotOkIsDongleWithoutHeadset when no
 * docked headset is found.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.LanvaRen;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    public class SitelPreconditionChecker : IProtocolPreconditionChecker
    {
        private readonly IDevice device;

        private readonly bool allowNoDockedHeadset;

        /// <summary>
        /// This constructor requires a docked headset on devices that have a dockable one.
        /// </summary>
        public SitelPreconditionChecker(IDevice device) : this(device, false)
        {
        }

        public SitelPreconditionChecker(IDevice device, bool allowNoDockedHeadset)
        {
            this.device = device;
            this.allowNoDockedHeadset = allowNoDockedHeadset;
        }

        public async Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            if (!device.HasDockableHeadset || allowNoDockedHeadset)
            {
                return ProtocolPreconditionStatus.Ok();
            }

            bool hasDockedHeadset = await HasDockedHeadsetAsync();

            if (!hasDockedHeadset)
            {
                return new ProtocolPreconditionStatus(new[] { PreconditionStatusCode.PrerequisitesNotOkIsDongleWithoutHeadset });
            }

            return ProtocolPreconditionStatus.Ok();
        }

        /// <summary>
        /// If reading the firmware version at HS_CRADLE succeeds, the headset counts as docked. Any
        /// exception from that read falls through to IsHeadsetDockedAsync. An exception from that
        /// call is also swallowed and reported as not docked.
        /// </summary>
        private async Task<bool> HasDockedHeadsetAsync()
        {
            try
            {
                await device.GetGnpFirmwareVersionAsync(Address.HS_CRADLE);
                return true;
            }
            catch (Exception)
            {
            }

            try
            {
                return await device.IsHeadsetDockedAsync();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
