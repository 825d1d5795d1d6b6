/*
 * Exposes a single read-only IFwuGnpDevice property; no setter is declared.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal interface IRecreatedDeviceAccess
    {
        IFwuGnpDevice RecreatedDevice { get; }
    }
}
