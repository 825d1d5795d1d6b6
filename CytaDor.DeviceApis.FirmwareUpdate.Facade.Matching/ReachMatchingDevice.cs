/*
 * Describes a Reach device from values supplied at construction. The serial is parsed and the
 * version converted once, then served unchanged. Name, busy state, connection type and protocol
 * are fixed. Firmware-update product id equals the normal one.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DeviceAbstractions;
    using UsbDeviceInformation;

    public class ReachMatchingDevice : MatchingDevice
    {
        private readonly VendorId vendorId;
        private readonly ProductId productId;

        private readonly SerialNumber serialNumber;
        private readonly FirmwareVersion firmwareVersion;

        public ReachMatchingDevice(VendorId vendorId, ProductId productId, string serialNumber, System.Version firmwareVersion)
        {
            this.vendorId = vendorId;
            this.productId = productId;
            // Any exception from `SerialNumber.Parse` propagates out of the constructor.
            this.serialNumber = SerialNumber.Parse(serialNumber);
            this.firmwareVersion = FirmwareVersion.From(firmwareVersion);
        }

        public override Task<bool> IsBusyAsync() => Task.FromResult(false);

        public override SerialNumber SerialNumber => this.serialNumber;

        public override Task<string> GetNameAsync() => Task.FromResult("Fenlario Reach");

        public override VendorId VendorId => this.vendorId;

        public override ProductId ProductId => this.productId;

        /// <summary>
        /// No real instance path is known, so an unknown-enumerator id is built on each read.
        /// </summary>
        public override DeviceInstanceId DeviceInstanceId => new DeviceInstanceId(DeviceEnumerator.Unknown, null);

        public override ProductId DfuProductId => this.productId;

        public override ConnectionType ConnectionType => ConnectionType.Usb;

        public override Task<FirmwareVersion> GetFirmwareVersionAsync() => Task.FromResult(this.firmwareVersion);

        /// <summary>
        /// Shares the PanaCast protocol id and, like `PanaCastMatchingDevice`, reports an empty
        /// protocol list.
        /// </summary>
        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => FirmwareUpdateProtocolId.PanaCast;

        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync() => Task.FromResult<IReadOnlyList<FirmwareUpdateProtocolId>>(new List<FirmwareUpdateProtocolId>());

        public override bool Equals(MatchingDevice other) => this.Equals(other as ReachMatchingDevice);

        /// <summary>
        /// Equal only to another Reach device with the same serial.
        /// </summary>
        private bool Equals(ReachMatchingDevice other) => other != null && this.SerialNumber == other.SerialNumber;
    }
}
