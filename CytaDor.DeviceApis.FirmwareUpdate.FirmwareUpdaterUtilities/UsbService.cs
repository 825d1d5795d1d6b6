using System.Linq;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;

namespace CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities
{
    /// <summary>
    /// Answers from a fresh enumeration of the attached USB devices, so a device that re-enumerates
    /// during an update is seen as soon as Windows lists it.
    /// </summary>
    public class UsbService : IUsbService
    {
        private readonly IUsbDeviceService usbDeviceService;
        private readonly IDriverService driverService;

        public UsbService(IUsbDeviceService usbDeviceService, IDriverService driverService)
        {
            this.usbDeviceService = usbDeviceService;
            this.driverService = driverService;
        }

        public bool IsAttached(VendorId vendorId, ProductId productId)
        {
            return usbDeviceService.GetAttachedUsbDevices(vendorId)
                                   .Any(device => device.UsbDeviceInfo.ProductId == productId);
        }

        public bool IsDriverInstallationInProgress()
        {
            return driverService.IsDriverInstallationInProgress();
        }
    }
}
