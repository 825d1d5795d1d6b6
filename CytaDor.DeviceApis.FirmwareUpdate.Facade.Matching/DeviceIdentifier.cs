/*
 * Holds the criteria for locating a device: an optional serial number and instance id, plus
 * normal-mode and firmware-update-mode product ids.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System.Collections.Generic;
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class DeviceIdentifier
    {
        public DeviceIdentifier(
            ModelBase.Option<SerialNumber> serialNumber,
            ModelBase.Option<DeviceInstanceId> deviceInstanceId,
            List<ProductId> productIds,
            List<ProductId> dfuProductIds)
        {
            this.SerialNumber = serialNumber;
            this.DeviceInstanceId = deviceInstanceId;
            // The lists are kept by reference, so later additions to the originals show through
            // these properties.
            this.ProductIds = productIds;
            this.DfuProductIds = dfuProductIds;
        }

        public ModelBase.Option<SerialNumber> SerialNumber { get; }

        public ModelBase.Option<DeviceInstanceId> DeviceInstanceId { get; }

        public IReadOnlyList<ProductId> ProductIds { get; }

        public IReadOnlyList<ProductId> DfuProductIds { get; }
    }
}
