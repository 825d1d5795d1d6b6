/*
 * Creates UsbHidDevice instances from device info, passing each one the logger given to this
 * factory, which the device hands on to its top-level collections.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class UsbHidDeviceFactory : IUsbHidDeviceFactory
    {
        private readonly ILogger _logger;

        public UsbHidDeviceFactory(ILogger logger)
        {
            _logger = logger;
        }

        public IUsbHidDevice CreateFrom(UsbHidDeviceInfo deviceInfo)
        {
            return new UsbHidDevice(_logger, deviceInfo);
        }
    }
}
