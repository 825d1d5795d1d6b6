/*
 * Appends a firmware version to a device serial number, given that serial number and a DFU product
 * ID.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.Helpers
{
    public interface ICsrSerialNumberModifier
    {
        Task AppendFirmwareVersionToSerialNumber(SerialNumber serialNumber, ProductId dfuPid);
    }
}
