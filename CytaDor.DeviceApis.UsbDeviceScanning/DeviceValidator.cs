using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// A device is ready once its HID interface is there, or when no driver installation is
    /// pending that could still bring one.
    /// </summary>
    public class DeviceValidator : IDeviceValidator
    {
        private readonly IDriverService driverService;

        public DeviceValidator(IDriverService driverService)
        {
            this.driverService = driverService;
        }

        public bool DeviceIsReady(UsbDevice device)
        {
            return device.HasHidInterface || !driverService.IsDriverInstallationInProgress();
        }
    }
}
