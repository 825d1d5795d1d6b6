using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    /// <summary>
    /// Describes a device found in firmware update mode. Equality and hashing use only the
    /// update-mode vendor and product IDs, so two entries with the same pair count as the same
    /// device.
    /// </summary>
    public class RecoverableDevice : IRecoverableDevice, IFwuDevice
    {
        private static readonly ProductId MotionOfficeId = new ProductId(0x1060);

        /// <summary>
        /// Normal-mode and update-mode product IDs are the same for this device.
        /// </summary>
        public static readonly RecoverableDevice MotionOffice = new RecoverableDevice(VendorId.Fenlario, MotionOfficeId, MotionOfficeId, "Fenlario MOTION OFFICE", UpdateProtocol.CsrStmHid)
        {
            HasDockableHeadset = true,
            IsSelfPowered = true,
            MustBePowerCycledAfterFirmwareUpdate = false
        };

        private RecoverableDevice(
            VendorId vendorId,
            ProductId normalModeProductId,
            ProductId dfuModeProductId,
            string name,
            UpdateProtocol updateProtocol)
        {
            NormalModeProductId = normalModeProductId;
            FirmwareUpdateModeVendorId = vendorId;
            FirmwareUpdateModeProductId = dfuModeProductId;
            Name = name;
            // ProductId is the update-mode ID, because a recoverable device is seen while it is in
            // update mode.
            ProductId = dfuModeProductId;
            // Relies on UpdateProtocol.Id matching the numeric values of FirmwareUpdateProtocolId.
            FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)updateProtocol.Id;
        }

        public RecoverableDevice(CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo.Device device)
            : this(device.DfuVendorId, device.ProductId, device.DfuProductId, device.Name, device.Protocol)
        {
            // Sets the same value the chained constructor already assigned from device.ProductId.
            NormalModeProductId = device.ProductId;
            // The Requires* flags from the update info are exposed here as Supports* properties.
            SupportsLanguagePackRegion = device.RequiresLanguagePackRegion;
            SupportsTunePackRegion = device.RequiresTunePackRegion;
            SupportsLanguageCode = device.RequiresLanguageSelection;
            IsSelfPowered = device.IsSelfPowered;
            MustBePowerCycledAfterFirmwareUpdate = device.MustBePowerCycledAfterFwUpdate;
            HasDockableHeadset = device.HasDockableHeadset;
        }

        /// <summary>
        ///     Name of the Device
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Product ID as received when device is queried for basic information
        /// </summary>
        public ProductId ProductId { get; }

        /// <summary>
        ///     Product ID used when the device is attached normally to the PC
        /// </summary>
        public ProductId NormalModeProductId { get; }

        /// <summary>
        ///     Vendor ID of device in GnDfu mode
        /// </summary>
        public VendorId FirmwareUpdateModeVendorId { get; }

        /// <summary>
        ///     Product ID of device in GnDfu mode
        /// </summary>
        public ProductId FirmwareUpdateModeProductId { get; }

        /// <summary>
        ///     True if the device is part of a model that can be connected with different language/charger adapter packages.
        /// </summary>
        public bool SupportsLanguagePackRegion { get; }

        /// <summary>
        ///     Similar to SupportsLanguagePackRegion, but for devices where the User does not set the Language.
        /// </summary>
        public bool SupportsTunePackRegion { get; }

        /// <summary>
        ///     True if the device is part of a model that set language via code configuration
        /// </summary>
        public bool SupportsLanguageCode { get; }

        /// <summary>
        /// Can the device can be powered without being connected to a PC
        /// </summary>
        public bool IsSelfPowered { get; private set; }

        public bool HasDockableHeadset { get; private set; }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        /// <summary>
        /// Should the device power cycled after a software update
        /// </summary>
        public bool MustBePowerCycledAfterFirmwareUpdate { get; private set; }

        public override string ToString()
        {
            return $"{Name} in update mode";
        }

        public override bool Equals(object obj)
        {
            var other = obj as RecoverableDevice;
            if (other == null)
            {
                return false;
            }

            // The exact type must match, so a derived type never equals a base instance even when
            // the IDs are the same.
            if (GetType() != other.GetType())
            {
                return false;
            }

            return other.FirmwareUpdateModeVendorId == FirmwareUpdateModeVendorId && other.FirmwareUpdateModeProductId == FirmwareUpdateModeProductId;
        }

        public override int GetHashCode()
        {
            // Puts the vendor ID in the upper 16 bits and the product ID in the lower ones. For
            // example, vendor 0x0001 with product 0x1060 gives 0x00011060, so IDs that fit in 16
            // bits give distinct hashes.
            return (FirmwareUpdateModeVendorId.Value << 16) + FirmwareUpdateModeProductId.Value;
        }
    }
}
