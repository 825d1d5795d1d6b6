/*
 * Represents a USB device in firmware update mode with fixed answers. It never reports busy and
 * returns a constant name, an unknown firmware version, an invalid serial number and only the
 * recoverable device's own protocol. Vendor, product and instance ids come from the USB info, and
 * the update target is the recoverable device itself.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    /// <summary>
    /// A set of USB devices that are known to not support the GN protocol, probably because
    /// the device is in firmware update mode.
    /// </summary>
    public class RecoverableMatchingDevice : MatchingDevice, ITargetDeviceMatchingDevice
    {
        private readonly IUsbDevice deviceInfo;

        public RecoverableMatchingDevice(IUsbDevice deviceInfo, IRecoverableDevice recoverableDevice)
        {
            this.deviceInfo = deviceInfo;
            RecoverableDevice = recoverableDevice;
        }

        public IRecoverableDevice RecoverableDevice { get; }
        /// <summary>
        /// The same object serves as both the recovery helper and the update target.
        /// </summary>
        public IFwuDevice TargetDevice => RecoverableDevice;

        /// <inheritdoc/>
        public override Task<bool> IsBusyAsync() => Task.FromResult(false);

        /// <inheritdoc/>
        public override Task<string> GetNameAsync() => Task.FromResult("Device in firmware update mode.");

        /// <inheritdoc/>
        public override VendorId VendorId => deviceInfo.VendorId;

        /// <inheritdoc/>
        public override ProductId ProductId => deviceInfo.ProductId;

        /// <inheritdoc/>
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;

        /// <inheritdoc/>
        public override ProductId DfuProductId => deviceInfo.ProductId;

        /// <inheritdoc/>
        public override SerialNumber SerialNumber => SerialNumber.Invalid;

        /// <inheritdoc/>
        public override ConnectionType ConnectionType => ConnectionType.Usb;

        /// <inheritdoc/>
        public override Task<FirmwareVersion> GetFirmwareVersionAsync() => Task.FromResult(FirmwareVersion.Unknown);

        /// <inheritdoc/>
        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => RecoverableDevice.FirmwareUpdateProtocolId;

        /// <inheritdoc/>
        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync()
        {
            // A single-item list: no alternative protocols are queried from a device in this
            // state.
            return Task.FromResult<IReadOnlyList<FirmwareUpdateProtocolId>>(new List<FirmwareUpdateProtocolId> { PrimaryFirmwareUpdateProtocolId });
        }

        /// <inheritdoc/>
        public override bool Equals(MatchingDevice other) => Equals(other as RecoverableMatchingDevice);

        /// <summary>
        /// The instance id is not compared, so two units of the same model in update mode count as
        /// equal.
        /// </summary>
        private bool Equals(RecoverableMatchingDevice other) => other != null && VendorId == other.VendorId && deviceInfo.ProductId == other.deviceInfo.ProductId;
    }
}
