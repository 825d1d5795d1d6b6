/*
 * Wraps one USB HID device as a GN protocol endpoint and carries the firmware-update settings
 * copied from a Device record. The constructor first builds the HID device, then builds a GN
 * protocol handler on top of it and subscribes to that handler's event packets. Read, write and
 * event methods each build a GnpPacket for the given address and pass it to that one handler. The
 * first firmware-version result is cached. Dispose releases the handler before the HID device it
 * runs on. Two instances are equal when they wrap equal HID devices.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public class FwuDevice : IDevice, IFwuGnpDevice, IOtaDevice
    {
        private readonly ILogger logger;
        /// <summary>
        /// Set to null by Dispose, so no protocol call can be made after disposal.
        /// </summary>
        private IGnProtocol gnpHandler;
        /// <summary>
        /// Filled by the first GetFirmwareVersionAsync call that returns a non-null version. Later
        /// calls return this value without querying the device.
        /// </summary>
        private FirmwareVersion firmwareVersion;

        /// <summary>
        /// With only this constructor, the firmware-update settings keep their defaults.
        /// FirmwareUpdateModeCommandType stays null, so EnterFwUpdateModeAsync matches no case and
        /// does nothing.
        /// </summary>
        public FwuDevice(ILogger logger, UsbHidDeviceInfo hidDeviceInfo, Address gnpAddress)
        {
            HidDevice = new UsbHidDevice(logger, hidDeviceInfo);

            NormalModeVendorId = HidDevice.VendorId;
            NormalModeProductId = HidDevice.ProductId;
            DeviceInstanceId = HidDevice.DeviceInstanceId;
            Name = HidDevice.Name;

            this.logger = logger;
            this.PrimaryGnpAddress = gnpAddress;

            // HidDevice must already be assigned here, because the handler is built on top of it.
            this.gnpHandler = new GnProtocolOverUsbHid(logger, this.HidDevice);
            // Sends every unsolicited event packet from the device through
            // OnGnProtocolEventPacketReceived to EventReceived. Dispose removes this subscription.
            this.gnpHandler.GnProtocolEventPacketReceived += OnGnProtocolEventPacketReceived;
        }

        /// <summary>
        /// Turns the record's primary address into an Address and chains to the HID constructor.
        /// After that it copies the firmware-update settings, so the handler already exists when
        /// they are set.
        /// </summary>
        public FwuDevice(ILogger logger, UsbHidDeviceInfo hidDeviceInfo, Device device)
            : this(logger, hidDeviceInfo, Address.Get(device.PrimaryGnpAddress))
        {
            this.FirmwareUpdateModeVendorId = device.DfuVendorId;
            this.FirmwareUpdateModeProductId = device.DfuProductId;
            this.FirmwareUpdateProtocolId = (FirmwareUpdateProtocolId)device.Protocol.Id;
            // Each alternative protocol's numeric Id is cast to the enum. ToList takes the list as
            // it is at construction time.
            this.AlternativeFirmwareUpdateProtocolIds = device.AlternativeProtocols.Select(protocol => (FirmwareUpdateProtocolId)protocol.Id).ToList();
            this.FirmwareUpdateModeCommandType = device.UpdateModeCommandType.Code; // Codes must be identical between GNP and DeviceInfo.
            SupportsLanguagePackRegion = device.RequiresLanguagePackRegion;
            SupportsTunePackRegion = device.RequiresTunePackRegion;
            SupportsLanguageCode = device.RequiresLanguageSelection;
            IsSelfPowered = device.IsSelfPowered;
            MustBePowerCycledAfterFirmwareUpdate = device.MustBePowerCycledAfterFwUpdate;
            MustBeDockedInCradleAfterFirmwareUpdate = device.MustBeDockedInCradleAfterFwUpdate;
            HasGnpAddress2 = device.HasGnpAddress2;
            HasDockableHeadset = device.HasDockableHeadset;
        }

        public IUsbHidDevice HidDevice { get; private set; }

        public VendorId NormalModeVendorId { get; }

        public ProductId NormalModeProductId { get; }

        public VendorId FirmwareUpdateModeVendorId { get; }

        public ProductId FirmwareUpdateModeProductId { get; }

        public UsbDeviceInstanceId DeviceInstanceId { get; }

        public string Name { get; }

        public ProductId ProductId => NormalModeProductId;

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; }

        public IReadOnlyList<FirmwareUpdateProtocolId> AlternativeFirmwareUpdateProtocolIds { get; }

        public Address PrimaryGnpAddress { get; }

        /// <summary>
        /// This is the only settings property with a public setter, so it can be changed after
        /// construction.
        /// </summary>
        public bool HasGnpAddress2 { get; set; }

        public bool HasDockableHeadset { get; }

        public bool SupportsLanguagePackRegion { get; }

        public bool SupportsTunePackRegion { get; }

        public bool SupportsLanguageCode { get; }

        public bool IsSelfPowered { get; }

        public bool MustBePowerCycledAfterFirmwareUpdate { get; }

        public bool MustBeDockedInCradleAfterFirmwareUpdate { get; }

        /// <summary>
        /// Maps the IOtaDevice member name onto this class's own property, so both names return the
        /// same value.
        /// </summary>
        bool IOtaDevice.MustBeDockedInCradleAfterFwUpdate => MustBeDockedInCradleAfterFirmwareUpdate;

        public string FirmwareUpdateModeCommandType { get; }

        public async Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // The ?? operator returns the cached value when it is set. Otherwise it awaits the
            // query on PrimaryGnpAddress and stores the result in the same expression. A null
            // result is not stored, so the next call queries again.
            return this.firmwareVersion ?? (this.firmwareVersion = await this.GetGnpFirmwareVersionAsync(this.PrimaryGnpAddress));
        }

        /// <summary>
        /// Chooses how to switch the device into firmware-update mode from the record's command
        /// type. Any value other than the two cases, including null, does nothing. In the
        /// "gnp_write" path only a write-report timeout is swallowed, and any other exception
        /// reaches the caller.
        /// </summary>
        public virtual async Task EnterFwUpdateModeAsync()
        {
            switch (this.FirmwareUpdateModeCommandType)
            {
                case "gnp_write":
                    try
                    {
                        await this.FirmwareUpdateOverDfuAsync();
                    }
                    catch (WriteReportTimeoutException)
                    {
                        // NOP, device does not always respond with Report Id 8 for the requested I2C command.
                    }

                    break;
                case "gnp_event":
                    try
                    {
                        // In this path a timeout is ignored and any other failure is only logged
                        // as a warning. The method therefore completes normally even when entering
                        // DFU mode failed.
                        await this.SendEventAsync(DFUSubcommand.FIRMWARE_UPDATE_OVER_DFU);
                    }
                    catch (WriteReportTimeoutException)
                    {
                        // NOP, device does not always respond with Report Id 8 for the requested I2C command.
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogWarning(ex, "Failed while entering DFU mode.");
                    }

                    break;
            }
        }

        /// <summary>
        /// A timeout of zero or less means "use the handler's own default" and calls the overload
        /// without a timeout. For example, TimeSpan.Zero takes the second branch. Only the payload
        /// of the response is returned.
        /// </summary>
        public async Task<PacketData> ReadAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            var requestPacket = GnpPacket.CreateReadPacket(command, targetGnpAddress, data);

            var responsePacket = timeout > TimeSpan.Zero 
                ? await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket, timeout) 
                : await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket);
            return responsePacket.Data;
        }

        /// <summary>
        /// Waits for the response in the same way as ReadAsync but throws the response away.
        /// Awaiting it still lets a timeout or protocol failure reach the caller.
        /// </summary>
        public async Task WriteAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            var requestPacket = GnpPacket.CreateWritePacket(command, targetGnpAddress, data);

            if (timeout > TimeSpan.Zero)
            {
                await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket, timeout);
            }
            else
            {
                await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket);
            }            
        }

        /// <summary>
        /// Sends the packet without waiting for any reply.
        /// </summary>
        public async Task SendEventAsync(Address targetGnpAddress, Subcommand command, PacketData data)
        {
            var requestPacket = GnpPacket.CreateEventPacket(command, targetGnpAddress, data);
            await this.gnpHandler.SendGnProtocolPacketAsync(requestPacket);
        }

        public event EventHandler<GnpInputEventArgs> EventReceived;

        /// <summary>
        /// Wraps the incoming packet in the public event-args type and raises EventReceived with
        /// this device as the sender, not the handler.
        /// </summary>
        private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs gnProtocolPacketInputEventArgs)
        {
            var eventArgs = new GnpInputEventArgs(gnProtocolPacketInputEventArgs.Packet);
            this.EventReceived?.Invoke(this, eventArgs);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The wait handle watches packets on this device's own handler and matches them with the
        /// caller's predicate.
        /// </summary>
        public IPacketWaitHandle CreatePacketWaitHandle(Func<GnpPacket, bool> predicate)
        {
            return new PacketWaitHandle(this.gnpHandler, predicate);
        }

        /// <summary>
        /// Equality depends only on the wrapped HID device. Two instances built from different
        /// Device records for the same HID device are equal, and GetHashCode follows the same rule.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as FwuDevice;

            return other != null && this.HidDevice.Equals(other.HidDevice);
        }

        public override int GetHashCode()
        {
            return this.HidDevice.GetHashCode();
        }

        /// <summary>
        /// The null checks make a second call do nothing. The event is removed before the handler
        /// is disposed. The handler is disposed before the HID device it was built on.
        /// </summary>
        public void Dispose()
        {
            if (this.gnpHandler != null)
            {
                this.gnpHandler.GnProtocolEventPacketReceived -= OnGnProtocolEventPacketReceived;
                this.gnpHandler.Dispose();
                this.gnpHandler = null;
            }

            if (this.HidDevice != null)
            {
                this.HidDevice.Dispose();
                this.HidDevice = null;
            }
        }
    }
}
