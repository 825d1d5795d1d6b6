/*
 * Creates a scanner either for a set of vendor ids or from a DeviceScannerConfiguration.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceScannerFactory
    {
        IUsbDeviceScanner CreateScannerFor(params VendorId[] vendors);
        IUsbDeviceScanner CreateScannerFor(DeviceScannerConfiguration configuration);
    }
}
