/*
 * Describes a device while it is in firmware update mode, as a settable record of its update-mode
 * vendor and product IDs, capability flags and update timing. Identity rests only on those two
 * IDs, which both Equals and GetHashCode use, so records that differ in other fields still compare
 * equal.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class RecoverableDevice : IRecoverableDevice
    {
        public string Name { get; set; }

        public int FirmwareUpdateModeVendorId { get; set; }

        public int FirmwareUpdateModeProductId { get; set; }

        public bool SupportsLanguagePackRegion { get; set; }

        public bool SupportsTunePackRegion { get; set; }

        public bool SupportsLanguageCode { get; set; }

        public bool IsSelfPowered { get; set; }

        public bool HasDockableHeadset { get; set; }

        public int FirmwareUpdateProtocolId { get; set; }

        public bool MustBePowerCycledAfterFirmwareUpdate { get; set; }

        public int FirmwareUpdateDurationInSeconds { get; set; }

        public string FirmwareInfoUrl { get; set; }

        public override string ToString()
        {
            return $"{Name} in update mode";
        }

        /// <summary>
        /// Needs the exact same runtime type, so a subclass instance never equals a base instance,
        /// even when the IDs match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj != null
                && GetType() == obj.GetType()
                && ((RecoverableDevice)obj).FirmwareUpdateModeVendorId == FirmwareUpdateModeVendorId
                && ((RecoverableDevice)obj).FirmwareUpdateModeProductId == FirmwareUpdateModeProductId;
        }

        public override int GetHashCode()
        {
            // Shifts the vendor ID into the upper 16 bits and adds the product ID, so vendor
            // 0x0001 with product 0x0002 gives 0x00010002.
            return (FirmwareUpdateModeVendorId << 16) + FirmwareUpdateModeProductId;
        }
    }
}
