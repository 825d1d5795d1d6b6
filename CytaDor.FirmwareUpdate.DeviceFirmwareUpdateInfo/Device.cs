/*
 * Describes one device model for firmware updates. The constructor fixes its USB IDs in normal and
 * DFU mode, its product type, GNP address, protocols and mode command type. The capability flags
 * and minimum updater version can be set only from within this assembly, as DeviceInfoParser does
 * with an object initializer after construction.
 */
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class Device
    {
        public Device(string name, VendorId vendorId, ProductId productId, VendorId dfuVendorId, ProductId dfuProductId, ProductTypeId productTypeId, int primaryGnpAddress, UpdateProtocol protocol, IEnumerable<UpdateProtocol> alternativeProtocols, UpdateModeCommandType updateModeCommandType)
        {
            Name = name;
            VendorId = vendorId;
            ProductId = productId;
            DfuVendorId = dfuVendorId;
            DfuProductId = dfuProductId;
            ProductTypeId = productTypeId;
            PrimaryGnpAddress = primaryGnpAddress;
            Protocol = protocol;
            // Copying to an array forces the parser's lazy protocol query to run once, here, so an
            // unknown protocol ID throws during construction; a null sequence throws as well.
            AlternativeProtocols = alternativeProtocols.ToArray();
            UpdateModeCommandType = updateModeCommandType;
        }

        public string Name { get; }
        public VendorId VendorId { get; }
        public ProductId ProductId { get; }
        public VendorId DfuVendorId { get; }
        public ProductId DfuProductId { get; }
        public ProductTypeId ProductTypeId { get; }
        public int PrimaryGnpAddress { get; }
        public UpdateProtocol Protocol { get; }
        public IReadOnlyList<UpdateProtocol> AlternativeProtocols { get; }
        public UpdateModeCommandType UpdateModeCommandType { get; }

        public bool RequiresLanguagePackRegion { get; internal set; }
        public bool RequiresTunePackRegion { get; internal set; }
        public bool RequiresLanguageSelection { get; internal set; }
        public bool HasGnpAddress2 { get; internal set; }
        public bool HasDockableHeadset { get; internal set; }
        public bool IsDongle { get; internal set; }
        public bool IsSelfPowered { get; internal set; }
        public bool MustBePowerCycledAfterFwUpdate { get; internal set; }
        public bool MustBeDockedInCradleAfterFwUpdate { get; internal set; }

        /// <summary>
        /// Null when the XML omits the attribute; Version.CompareTo counts null as smaller, so such
        /// devices always pass the version filter in DeviceFwuInfoCollection.MergeWith.
        /// </summary>
        public global::System.Version MinFwuAppVersion { get; internal set; }

        public override string ToString() => Name;
    }
}
