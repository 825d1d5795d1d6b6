using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    /// <summary>
    /// Provides a method to create <see cref="GnProtocolOverUsbHid"/>.
    /// </summary>
    public interface IGnProtocolOverUsbHidFactory
    {
        /// <summary>
        /// Determines whether specified device is supported by current USB HID factory.
        /// </summary>
        /// <param name="deviceInfo">Device information.</param>
        bool IsSupported(UsbHidDeviceInfo deviceInfo);

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="device">USB HID device information.</param>
        /// <param name="options">Mutex options.</param>
        GnProtocolOverUsbHid Create(UsbHidDeviceInfo device, GnpMutexOptions options = null);

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="device">USB HID device.</param>
        /// <param name="options">Mutex options.</param>
        GnProtocolOverUsbHid Create(UsbHidDevice device, GnpMutexOptions options = null);

        /// <summary>
        /// Creates a new instance of <see cref="GnProtocolOverUsbHid"/>.
        /// </summary>
        /// <param name="tlc">USB HID device top level collection.</param>
        /// <param name="options">Mutex options.</param>
        GnProtocolOverUsbHid Create(ITopLevelCollection tlc, GnpMutexOptions options = null);
    }
}
