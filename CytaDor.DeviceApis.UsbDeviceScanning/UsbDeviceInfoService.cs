/*
 * Answers questions about attached devices by querying IUsbDeviceService on every call. It
 * projects each UsbDevice to its USB view or, when it has HID collections, to its HID view.
 */
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Looks up the devices attached at the moment of the call; no scanner needs to run.
    /// </summary>
    public class UsbDeviceInfoService : IUsbDeviceInfoService
    {
        private readonly IUsbDeviceService usbDeviceService;

        public UsbDeviceInfoService(IUsbDeviceService usbDeviceService)
        {
            this.usbDeviceService = usbDeviceService;
        }

        public DeviceCollection<UsbDeviceInfo> GetAttachedUsbDevices(params VendorId[] vendorIds)
        {
            return new DeviceCollection<UsbDeviceInfo>(
                usbDeviceService.GetAttachedUsbDevices(vendorIds).Select(d => d.UsbDeviceInfo));
        }

        public DeviceCollection<UsbHidDeviceInfo> GetAttachedHidDevices(params VendorId[] vendorIds)
        {
            // WhereSome drops devices without HID collections, so this list can be shorter than
            // the USB list.
            return new DeviceCollection<UsbHidDeviceInfo>(
                usbDeviceService.GetAttachedUsbDevices(vendorIds).Select(d => d.HidInfo).WhereSome());
        }

        public bool IsAttached(VendorId vendorId, ProductId productId)
        {
            // Narrows to the one vendor first, so the product id is compared only among that
            // vendor's devices.
            return GetAttachedUsbDevices(vendorId).Contains(productId);
        }
    }
}
