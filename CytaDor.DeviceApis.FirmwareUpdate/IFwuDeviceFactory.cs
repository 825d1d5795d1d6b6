/*
 * Declares a factory that classifies USB devices by vendor and product id and creates
 * firmware-update device objects: from USB HID information, as recoverable devices, or as OTA
 * devices reached through a dongle or a GN protocol.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFwuDeviceFactory
    {
        bool IsDongleDevice(VendorId vendorId, ProductId productId);
        DeviceInfoMatch IsKnownDevice(VendorId vendorId, ProductId productId);
        Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo hidDeviceInfo);
        IRecoverableDevice CreateRecoverableDevice(VendorId vendorId, ProductId productId);
        /// <summary>
        /// The target is addressed by its GNP address through the given dongle device.
        /// </summary>
        IOtaDevice CreateDongleConnectedOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, Address targetGnpAddress, IDevice dongle);
        IOtaDevice CreateOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, IGnProtocol gnProtocol, Address targetGnpAddress);
        IRecoverableDevice CreateFenlarioMotionOffice();
    }
}
