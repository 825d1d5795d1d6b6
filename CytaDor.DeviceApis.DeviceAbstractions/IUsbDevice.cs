using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// A device attached over USB, known by its ids.
    /// </summary>
    public interface IUsbDevice
    {
        VendorId VendorId { get; }

        ProductId ProductId { get; }

        UsbDeviceInstanceId DeviceInstanceId { get; }
    }
}
