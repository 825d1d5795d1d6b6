/*
 * Presents one USB HID device as a firmware-updateable device that speaks the GN protocol. The
 * constructor reads the identity values from the HID device once, and creates a protocol handler
 * that it owns. Every read, write and event send builds a GnpPacket and passes it through that
 * handler. Read and write calls await the device's response, but event sends do not. Event packets
 * that the handler receives are raised again on this object. Dispose detaches the event forwarding
 * and then disposes the handler.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.CphAdvance
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using CytaDor.DeviceApis.LanvaRen;
    using CytaDor.DeviceApis.LanvaRen.UsbHid;
    using CytaDor.DeviceApis.UsbDeviceInformation;
    using CytaDor.DeviceApis.UsbHidDevices;

    using Microsoft.Extensions.Logging;

    #endregion

    internal class InternalDevice : IDevice, IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Owned by this instance: it is created in the constructor and disposed in Dispose. Every
        /// packet this class sends or waits for goes through it.
        /// </summary>
        private readonly IGnProtocol gnpHandler;

        #endregion

        public InternalDevice(ILogger logger, IUsbHidDevice hidDevice)
        {
            // These values are read from hidDevice only here. The properties are not refreshed
            // afterwards, so they keep the values from construction time.
            this.VendorId = hidDevice.VendorId;
            this.NormalModeProductId = hidDevice.ProductId;
            this.DeviceInstanceId = hidDevice.DeviceInstanceId;
            this.Name = hidDevice.Name;
            this.FirmwareVersion = hidDevice.FirmwareVersion;
            // Starts at Address.BASE and has a public setter. EnterFwUpdateModeAsync targets
            // whatever address is set at the moment it is called.
            this.PrimaryGnpAddress = Address.BASE;
            this.HasGnProtocolSupport = hidDevice.HasGnProtocolSupport;

            // This device does not currently support alternative update protocols.
            this.AlternativeFirmwareUpdateProtocolIds = new List<FirmwareUpdateProtocolId>();

            // The handler is built with its own packet reader and default mutex options, so it
            // does not share state with any other handler.
            this.gnpHandler = new GnProtocolOverUsbHid(logger, hidDevice, new RawPacketDataReader(), new GnpMutexOptions());
            // Detached again in Dispose, so the handler stops holding a reference to this instance
            // through the event.
            this.gnpHandler.GnProtocolEventPacketReceived += OnGnProtocolEventPacketReceived;
        }

        #region IFirmwareUpdateableDevice implementation

        public VendorId VendorId { get; private set; }

        public ProductId NormalModeProductId { get; private set; }

        /// <summary>
        /// The device has a single product id here, so ProductId always equals NormalModeProductId.
        /// </summary>
        public ProductId ProductId => NormalModeProductId;

        public UsbDeviceInstanceId DeviceInstanceId { get; private set; }
        
        public ProductId FirmwareUpdateModeProductId { get; private set; }
        
        public string Name { get; private set; }

        public FirmwareVersion FirmwareVersion { get; private set; }

        /// <summary>
        /// Returns the value cached at construction without sending anything to the device.
        /// </summary>
        public Task<FirmwareVersion> GetFirmwareVersionAsync() => Task.FromResult(this.FirmwareVersion);

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId { get; private set; }

        public IReadOnlyList<FirmwareUpdateProtocolId> AlternativeFirmwareUpdateProtocolIds { get; }

        public Address PrimaryGnpAddress { get; set; }

        public bool HasGnpAddress2 { get; private set; }

        public bool HasDockableHeadset { get; private set; }
        public bool SupportsLanguagePackRegion { get; private set; }
        public bool SupportsTunePackRegion { get; private set; }
        public bool SupportsLanguageCode { get; private set; }

        public int FirmwareUpdateDurationInSeconds { get; private set; }

        public bool MustBePowerCycledAfterFirmwareUpdate
        {
            get { throw new NotSupportedException(); }
        }

        public bool MustBeDockedInCradleAfterFirmwareUpdate
        {
            get { throw new NotSupportedException(); }
        }

        public SerialNumber GetSerialNumber(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public FirmwareVersion GetFirmwareVersion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public FirmwareVersion GetGraphicsFirmwareVersion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public FirmwareVersion GetLanguagePackFirmwareVersion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public FirmwareVersion GetTunePackFirmwareVersion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public async Task<(int majorType, int identifier)> GetDeviceTypeAsync(int targetGnpAddress)
        {
            // Builds a TYPE read packet for the given address, and waits on the handler's default
            // timeout for the reply.
            var packet = GnpPacket.CreateReadPacket(IDENTSubcommand.TYPE, Address.Get(targetGnpAddress));
            var response = await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet);
            // Takes bytes 1 and 2 of the response data, and ignores byte 0. For example, response
            // data {0, 3, 7} yields (majorType 3, identifier 7).
            return (response.Data[1], response.Data[2]);
        }

        public async Task EnterFwUpdateModeAsync()
        {
            // Sends a write with an empty raw payload to the primary address. The task completes
            // only after the device's response arrives.
            var packet = GnpPacket.CreateWritePacket(DFUSubcommand.FIRMWARE_UPDATE_OVER_DFU, this.PrimaryGnpAddress, new LanvaRen.DataTypes.Raw(Array.Empty<byte>()));
            await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet);
        }

        public bool HasGnProtocolSupport { get; }

        #endregion


        #region IGnProtocol Implementation

        public bool IsHeadsetDocked()
        {
            throw new NotSupportedException();
        }

        public int GetLanguagePackRegion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public int GetTunePackRegion(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        public int GetLanguageCode(int targetGnpAddress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends a read packet with the specified data to the sub command.
        /// </summary>
        /// <param name="targetGnpAddress"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="timeout">The timeout of the GNP packet.</param>
        /// <returns></returns>
        public async Task<PacketData> ReadAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            var packet = GnpPacket.CreateReadPacket(command, targetGnpAddress, data);
            // A zero or negative timeout selects the overload without a timeout, so the handler's
            // default applies. For example, TimeSpan.Zero uses the default, while 2 seconds is
            // passed through.
            var response = timeout > TimeSpan.Zero
                           ? await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet, timeout)
                           : await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet);

            return response.Data;
        }

        /// <summary>
        /// Sends a write packet with the specified data to sub command.
        /// </summary>
        /// <param name="targetGnpAddress"></param>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="timeout">The timeout of the GNP packet.</param>
        public async Task WriteAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            // Uses the same timeout rule as ReadAsync, but the response data is discarded, so the
            // caller only learns that a reply came.
            var packet = GnpPacket.CreateWritePacket(command, targetGnpAddress, data);
            if (timeout > TimeSpan.Zero)
            {
                await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet, timeout);
            }
            else
            {
                await this.gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(packet);
            }
        }

        public async Task SendEventAsync(Address targetGnpAddress, Subcommand command, PacketData data)
        {
            var packet = GnpPacket.CreateEventPacket(command, targetGnpAddress, data);
            // Events are sent without waiting for a response, so this completes once the handler
            // has sent the packet.
            await this.gnpHandler.SendGnProtocolPacketAsync(packet);
        }

        public IPacketWaitHandle CreatePacketWaitHandle(Func<GnpPacket, bool> predicate)
        {
            // The handle watches packets arriving on this device's handler. The caller's predicate
            // decides which packet satisfies the wait.
            return new PacketWaitHandle(this.gnpHandler, predicate);
        }

        public event EventHandler<GnpInputEventArgs> EventReceived;

        /// <summary>
        /// Wraps the handler's packet in GnpInputEventArgs and raises it with this device as
        /// sender, so subscribers never see the handler itself.
        /// </summary>
        private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs e)
        {
            // With no subscribers attached, the packet is dropped.
            this.EventReceived?.Invoke(this, new GnpInputEventArgs(e.Packet));
        }

        #endregion

        #region IUsbHidDevice Implementation

        public event EventHandler DeviceRemoved;

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            if (this.gnpHandler != null)
            {
                // Detaches the forwarder before the handler is disposed, so no handler event
                // reaches this instance once disposal has started.
                this.gnpHandler.GnProtocolEventPacketReceived -= OnGnProtocolEventPacketReceived;
            }
            this.gnpHandler?.Dispose();
        }

        #endregion
    }
}
