/*
 * Represents a device reached over the air through another GNP device, such as a dongle or a
 * wrapped protocol channel. The identity and firmware-update settings are copied from a DFU
 * record. Every read, write, event send and wait handle is forwarded unchanged to the inner
 * device. Events from the inner device are raised again with this object as sender. The inner
 * device is borrowed, so Dispose only detaches the event subscription.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public class FwuOtaDevice : IOtaDevice
    {
        private readonly IGnpDevice gnpDevice;

        public FwuOtaDevice(Device device, Address targetGnpAddress, IGnpDevice gnpDevice)
        {
            // Both this property and ProductId take the record's normal-mode product id.
            NormalModeProductId = device.ProductId;
            FirmwareUpdateModeVendorId = device.DfuVendorId;
            FirmwareUpdateModeProductId = device.DfuProductId;
            Name = device.Name;
            ProductId = device.ProductId;
            // This is the remote target's address, not the transport's address, and it is used by
            // GetFirmwareVersionAsync.
            PrimaryGnpAddress = targetGnpAddress;

            this.gnpDevice = gnpDevice;

            IsSelfPowered = device.IsSelfPowered;
            MustBeDockedInCradleAfterFwUpdate = device.MustBeDockedInCradleAfterFwUpdate;
            this.FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)device.Protocol.Id;
            SupportsLanguageCode = device.RequiresLanguageSelection;
            SupportsTunePackRegion = device.RequiresTunePackRegion;
            MustBePowerCycledAfterFirmwareUpdate = device.MustBePowerCycledAfterFwUpdate;
            // Subscribes to every event from the shared transport. Dispose removes this handler.
            gnpDevice.EventReceived += this.Dongle_EventReceived;
        }

        public string Name { get; }

        public ProductId ProductId { get; }

        public ProductId NormalModeProductId { get; }

        public VendorId FirmwareUpdateModeVendorId { get; }

        public ProductId FirmwareUpdateModeProductId { get; }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        public Address PrimaryGnpAddress { get; }

        public bool IsSelfPowered { get; }

        public bool MustBeDockedInCradleAfterFwUpdate { get; }

        public bool SupportsLanguageCode { get; }

        public bool SupportsTunePackRegion { get; }

        public bool MustBePowerCycledAfterFirmwareUpdate { get; }

        public event EventHandler<GnpInputEventArgs> EventReceived;

        /// <summary>
        /// Reads the version from the target's address on every call.
        /// </summary>
        public Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // Unlike FwuDevice, no result is cached here.
            return this.GetFirmwareVersionAsync(PrimaryGnpAddress);
        }

        /// <summary>
        /// Forwarded as-is, so how the timeout is handled depends on the inner device. For example,
        /// GnProtocolDeviceWrapper treats zero or less as "use the default".
        /// </summary>
        public Task<PacketData> ReadAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            return this.gnpDevice.ReadAsync(targetGnpAddress, command, data, timeout);
        }

        public Task WriteAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            return this.gnpDevice.WriteAsync(targetGnpAddress, command, data, timeout);
        }

        public Task SendEventAsync(Address targetGnpAddress, Subcommand command, PacketData data)
        {
            return this.gnpDevice.SendEventAsync(targetGnpAddress, command, data);
        }

        /// <summary>
        /// The predicate must do any filtering by address, because no address filter is added here.
        /// </summary>
        public IPacketWaitHandle CreatePacketWaitHandle(Func<GnpPacket, bool> predicate)
        {
            return this.gnpDevice.CreatePacketWaitHandle(predicate);
        }

        /// <summary>
        /// Raises the event again with this object as sender, so subscribers see the OTA device and
        /// not the transport.
        /// </summary>
        private void Dongle_EventReceived(object sender, GnpInputEventArgs e)
        {
            this.EventReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Leaves gnpDevice undisposed, because whoever supplied it keeps ownership of it.
        /// </summary>
        public void Dispose()
        {
            this.gnpDevice.EventReceived -= this.Dongle_EventReceived;
        }
    }
}
