/*
 * Contract for one firmware-update step: run it with a progress callback, and receive USB HID
 * device arrival and removal notifications.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    public interface IFwuTask
    {
        Task Execute(TaskProgressHandler progressHandler);
        Task DeviceAdded(UsbHidDeviceInfo device);
        Task DeviceRemoved(UsbHidDeviceInfo device);
    }
}
