using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Scanners made here share the connection tracker and services; each is started and disposed
    /// by its caller.
    /// </summary>
    public class UsbDeviceScannerFactory : IUsbDeviceScannerFactory
    {
        private readonly IUsbDeviceConnectionTracker connectionTracker;
        private readonly IUsbDeviceService usbDeviceService;
        private readonly IDeviceValidator deviceValidator;
        private readonly IDriverService driverService;

        public UsbDeviceScannerFactory(IUsbDeviceConnectionTracker connectionTracker, IUsbDeviceService usbDeviceService,
                                       IDeviceValidator deviceValidator, IDriverService driverService)
        {
            this.connectionTracker = connectionTracker;
            this.usbDeviceService = usbDeviceService;
            this.deviceValidator = deviceValidator;
            this.driverService = driverService;
        }

        public IUsbDeviceScanner CreateScannerFor(params VendorId[] vendors)
        {
            return CreateScannerFor(new DeviceScannerConfiguration(vendors));
        }

        public IUsbDeviceScanner CreateScannerFor(DeviceScannerConfiguration configuration)
        {
            return new UsbDeviceScanner(configuration, connectionTracker, usbDeviceService, deviceValidator,
                                        driverService);
        }
    }
}
