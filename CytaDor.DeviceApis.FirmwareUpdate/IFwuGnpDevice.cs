using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// A device that carries firmware update data and is reached with GNP packets.
    /// </summary>
    public interface IFwuGnpDevice : IGnpDevice, IFwuDevice
    {
        /// <summary>
        /// The application firmware version at the device's primary GNP address.
        /// </summary>
        Task<FirmwareVersion> GetFirmwareVersionAsync();
    }
}
