/*
 * Turns HID and plain USB device descriptions into update or recoverable devices, each wrapped in
 * an Option.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    public interface IUsbFwuDeviceFactory
    {
        Task<Option<IFwuDevice>> CreateAsync(UsbHidDeviceInfo device);
        Option<IRecoverableDevice> CreateRecoverableDevice(UsbDeviceInfo device);
    }
}
