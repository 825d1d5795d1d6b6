/*
 * Adapts a firmware-update info `Device` record to `IFwuDevice` by reading its product ids,
 * protocol and power-cycle flag straight through, with `Name` throwing `NotSupportedException`.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    using System;
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.UsbDeviceInformation;
    using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;

    internal class HubFwuDevice : IFwuDevice
    {
        private readonly Device updateInfo;

        public HubFwuDevice(Device updateInfo)
        {
            this.updateInfo = updateInfo;
        }

        public string Name => throw new NotSupportedException();

        public ProductId ProductId => this.updateInfo.ProductId;

        /// <summary>
        /// Normal mode reuses `ProductId`, so `ProductId` and `NormalModeProductId` always agree.
        /// </summary>
        public ProductId NormalModeProductId => this.updateInfo.ProductId;

        public ProductId FirmwareUpdateModeProductId => this.updateInfo.DfuProductId;

        /// <summary>
        /// The protocol's numeric `Id` is cast directly to the enum, so both numbering schemes must
        /// line up.
        /// </summary>
        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId => (FirmwareUpdateProtocolId)this.updateInfo.Protocol.Id;

        public bool MustBePowerCycledAfterFirmwareUpdate => this.updateInfo.MustBePowerCycledAfterFwUpdate;
    }
}
