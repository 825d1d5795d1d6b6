/*
 * Wraps an over-the-air `IOtaDevice` as a `MatchingDevice` and exposes it as the target device.
 * Serial, product id and connection type are fixed at construction. Firmware-update product id,
 * protocol, version, name and busy state are read from the wrapped device on each access.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DeviceAbstractions;
    using UsbDeviceInformation;

    public class OtaMatchingDevice : MatchingDevice, ITargetDeviceMatchingDevice
    {
        public OtaMatchingDevice(SerialNumber serialNumber, ProductId productId, IOtaDevice fwuDevice, ConnectionType connectionType)
        {
            this.SerialNumber = serialNumber;
            this.ProductId = productId;
            this.OtaDevice = fwuDevice;
            this.ConnectionType = connectionType;
        }

        public IOtaDevice OtaDevice { get; }

        public IFwuDevice TargetDevice => this.OtaDevice;

        public override SerialNumber SerialNumber { get; }

        /// <summary>
        /// Vendor is always the fixed `Fenlario` value, regardless of the wrapped device.
        /// </summary>
        public override VendorId VendorId => VendorId.Fenlario;

        public override ProductId ProductId { get; }

        public override ProductId DfuProductId => this.OtaDevice.FirmwareUpdateModeProductId;

        /// <summary>
        /// A fresh unknown-enumerator instance id is built on each read, since OTA links have no
        /// device instance path.
        /// </summary>
        public override DeviceInstanceId DeviceInstanceId => new DeviceInstanceId(DeviceEnumerator.Unknown, null);

        public override ConnectionType ConnectionType { get; }

        /// <summary>
        /// Equality uses the serial only, so the same unit seen over Bluetooth LE and Classic
        /// counts as equal; `GetHashCode` matches this.
        /// </summary>
        public override bool Equals(MatchingDevice other) => this.Equals(other as OtaMatchingDevice);

        public override bool Equals(object obj) => this.Equals(obj as OtaMatchingDevice);

        private bool Equals(OtaMatchingDevice other) => other != null && this.SerialNumber.Equals(other.SerialNumber);

        public override int GetHashCode() => this.SerialNumber.GetHashCode();

        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => this.OtaDevice.FirmwareUpdateProtocolId;

        /// <summary>
        /// A single-element list holding the device's one protocol, equal to
        /// `PrimaryFirmwareUpdateProtocolId`.
        /// </summary>
        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync() =>
            Task.FromResult<IReadOnlyList<FirmwareUpdateProtocolId>>(
                new[]
                {
                    this.OtaDevice.FirmwareUpdateProtocolId
                });

        public override Task<FirmwareVersion> GetFirmwareVersionAsync() => this.OtaDevice.GetFirmwareVersionAsync();

        public override Task<string> GetNameAsync() => Task.FromResult(this.OtaDevice.Name);

        public override Task<bool> IsBusyAsync() => this.OtaDevice.IsBusyAsync();
    }
}
