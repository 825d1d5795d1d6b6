/*
 * Holds fixed product ids used when looking for devices in firmware-update (DFU) mode.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public static class DfuProductId
    {
        /// <summary>
        /// HubService waits for this id after switching a hub into DFU mode.
        /// </summary>
        public static readonly ProductId Link950 = new ProductId(0x4041);
        public const int CphAdvanceBaseBc = 0x1060;
    }
}
