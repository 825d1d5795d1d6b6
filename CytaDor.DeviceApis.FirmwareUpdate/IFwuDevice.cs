/*
 * Describes a device to be firmware-updated: its name, current product id, separate product ids
 * for normal and update mode, update protocol, and whether it needs a power cycle afterwards.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFwuDevice
    {
        string Name { get; }

        ProductId ProductId { get; }

        ProductId NormalModeProductId { get; }

        ProductId FirmwareUpdateModeProductId { get; }

        FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        bool MustBePowerCycledAfterFirmwareUpdate { get; }
    }
}
