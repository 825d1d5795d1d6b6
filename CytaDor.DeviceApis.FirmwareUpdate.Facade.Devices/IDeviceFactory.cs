/*
 * Creates the device objects that a firmware update works with: OTA devices reached through a
 * dongle or a protocol object, recoverable devices built from USB information, and update devices
 * built from HID information. It also classifies USB devices as dongles or known devices.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public interface IDeviceFactory
    {
        IOtaDevice CreateOtaDevice(ProductId headsetFwuModePid, IDevice dongle);
        IOtaDevice CreateOtaDevice(ProductId headsetFwuModePid, IGnProtocol gnp);
        IRecoverableDevice CreateRecoverableDevice(IUsbDevice deviceInfo);
        IRecoverableDevice CreateFenlarioMotionOffice();
        bool IsDongleDevice(IUsbDevice deviceInfo);
        DeviceInfoMatch IsKnownDevice(IUsbDevice deviceInfo);
        DeviceInfoMatch IsKnownFenlarioDevice(ProductId productId);
        Task<IDevice> CreateFwuDeviceAsync(UsbHidDeviceInfo deviceInfo);
    }
}
