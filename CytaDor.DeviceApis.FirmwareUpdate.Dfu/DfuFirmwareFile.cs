using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Dfu
{
    /// <summary>
    /// What a DFU file states about itself: the USB ids it is made for and the firmware version.
    /// </summary>
    public class DfuFirmwareFile
    {
        public DfuFirmwareFile(string path, VendorId vendorId, ProductId productId, string comment, FirmwareVersion firmwareVersion)
        {
            Path = path;
            VendorId = vendorId;
            ProductId = productId;
            Comment = comment;
            FirmwareVersion = firmwareVersion;
        }

        public string Path { get; }

        public VendorId VendorId { get; }

        /// <summary>
        /// The product id of the device in DFU mode.
        /// </summary>
        public ProductId ProductId { get; }

        public string Comment { get; }

        public FirmwareVersion FirmwareVersion { get; }

        /// <summary>
        /// Throws unless the file is a Fenlario file for the device with this DFU-mode product id.
        /// </summary>
        public void ValidateForDfuProductId(ProductId dfuProductId)
        {
            if (!VendorId.Fenlario.Equals(VendorId) || !ProductId.Equals(dfuProductId))
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.IncorrectDfuFile,
                    $"DFU file {Path} is for 0x{VendorId.Value:X04}:0x{ProductId.Value:X04}, not for 0x{VendorId.Fenlario.Value:X04}:0x{dfuProductId.Value:X04}");
            }
        }
    }
}
