/*
 * Presents a desk hub, reached through an attached device, as a device that firmware update can
 * match. Identity comes from the serial number and update info passed in. Live queries for name,
 * busy state, firmware version and protocols go to the attached device at the DESK_HUB address.
 * The update target is a HubFwuDevice built from the same update info, and the firmware version is
 * cached after the first non-null reply.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    public class HubMatchingDevice : MatchingDevice, ITargetDeviceMatchingDevice
    {
        /// <summary>
        /// Supplies the product ids and the list of alternative protocols the hub may use, and is
        /// also the source TargetDevice is built from.
        /// </summary>
        private readonly Device updateInfo;
        /// <summary>
        /// Cache for GetFirmwareVersionAsync; it stays null until a query returns a value.
        /// </summary>
        private FirmwareVersion firmwareVersion;

        public HubMatchingDevice(SerialNumber serialNumber, Device updateInfo, IDevice attachedDevice)
        {
            SerialNumber = serialNumber;
            AttachedDevice = attachedDevice;
            TargetDevice = new HubFwuDevice(updateInfo);
            this.updateInfo = updateInfo;
        }

        public IDevice AttachedDevice { get; }
        public IFwuDevice TargetDevice { get; }

        /// <inheritdoc/>
        public override Task<bool> IsBusyAsync() => AttachedDevice.IsBusyAsync();

        /// <inheritdoc/>
        public override Task<string> GetNameAsync() => AttachedDevice.GetGnpNameAsync(Address.DESK_HUB);

        /// <inheritdoc/>
        public override VendorId VendorId => VendorId.Fenlario;

        /// <inheritdoc/>
        public override ProductId ProductId => updateInfo.ProductId;

        /// <inheritdoc/>
        public override SerialNumber SerialNumber { get; }

        /// <inheritdoc/>
        public override DeviceInstanceId DeviceInstanceId => new DeviceInstanceId(DeviceEnumerator.Unknown, null);

        /// <inheritdoc/>
        public override ProductId DfuProductId => updateInfo.DfuProductId;

        /// <inheritdoc/>
        public override ConnectionType ConnectionType => ConnectionType.Usb;

        /// <inheritdoc/>
        public override async Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // Reads the field once into a local so the value checked is the value returned. The
            // reply is then stored so later calls skip the round trip; a null reply leaves the
            // cache empty and the next call asks again.
            var firmwareVersion = this.firmwareVersion;
            if (firmwareVersion == null)
            {
                var response = await AttachedDevice.GetFirmwareVersionAsync(Address.DESK_HUB);
                firmwareVersion = this.firmwareVersion = response;
            }

            return firmwareVersion;
        }

        /// <inheritdoc/>
        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => TargetDevice.FirmwareUpdateProtocolId;

        /// <inheritdoc/>
        public override async Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync()
        {
            var supportedProtocols = new List<FirmwareUpdateProtocolId>() { TargetDevice.FirmwareUpdateProtocolId };
            var gnpProtocols = await AttachedDevice.GetFirmwareUpdateProtocolsAsync(Address.DESK_HUB);
            // Keeps only hub-reported protocols whose numeric value matches an Id in the update
            // info's alternatives. For example, if the hub reports 3 and 5 and only 5 is listed,
            // the result is the primary protocol followed by 5.
            supportedProtocols.AddRange(gnpProtocols.Where(protocol => updateInfo.AlternativeProtocols.Any(p => p.Id == (int)protocol)));

            return supportedProtocols;
        }

        /// <inheritdoc/>
        public override bool Equals(MatchingDevice other) => Equals(other as HubMatchingDevice);

        /// <summary>
        /// Identity is the serial number alone; any other MatchingDevice type fails the cast and
        /// compares unequal.
        /// </summary>
        private bool Equals(HubMatchingDevice other) => other != null && SerialNumber == other.SerialNumber;
    }
}
