/*
 * Carries the USB vendor and product IDs of a rejected device, with a fixed not-supported message,
 * so handlers can tell which device it was.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class UnsupportedDeviceException : Exception
    {
        public UnsupportedDeviceException(VendorId vendor, ProductId productId) : base("The specified device is not supported")
        {
            Vendor = vendor;
            ProductId = productId;
        }

        public VendorId Vendor { get; }
        public ProductId ProductId { get; }
    }
}
