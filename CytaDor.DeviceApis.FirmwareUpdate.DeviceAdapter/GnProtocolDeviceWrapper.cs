/*
 * Presents a raw IGnProtocol channel as an IGnpDevice. Each call builds a GnpPacket for the
 * address passed to it and sends it over the channel, and unsolicited event packets are raised
 * again as EventReceived. It takes ownership of the channel: Dispose detaches the handler and
 * disposes the protocol.
 */
using CytaDor.DeviceApis.LanvaRen;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    internal class GnProtocolDeviceWrapper : IGnpDevice
    {
        private readonly IGnProtocol gnp;

        public GnProtocolDeviceWrapper(IGnProtocol gnp, Address primaryGnpAddress)
        {
            this.gnp = gnp;
            // Stored for callers only; the methods here use the address passed to each call.
            PrimaryGnpAddress = primaryGnpAddress;
            this.gnp.GnProtocolEventPacketReceived += Gnp_GnProtocolEventPacketReceived;
        }

        public Address PrimaryGnpAddress { get; }

        public event EventHandler<GnpInputEventArgs> EventReceived;

        /// <summary>
        /// A timeout of zero or less selects the protocol's default-timeout overload. Only the
        /// response payload is returned.
        /// </summary>
        public async Task<PacketData> ReadAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            var requestPacket = GnpPacket.CreateReadPacket(command, targetGnpAddress, data);

            var responsePacket = timeout > TimeSpan.Zero
                ? await this.gnp.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket, timeout)
                : await this.gnp.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket);
            return responsePacket.Data;
        }

        public async Task WriteAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout)
        {
            var requestPacket = GnpPacket.CreateWritePacket(command, targetGnpAddress, data);

            // Picks one of the two send tasks and awaits it, so failures reach the caller while
            // the response is thrown away.
            await (timeout > TimeSpan.Zero
                ? this.gnp.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket, timeout)
                : this.gnp.SendGnProtocolPacketAndWaitForResponseAsync(requestPacket));
        }

        public async Task SendEventAsync(Address targetGnpAddress, Subcommand command, PacketData data)
        {
            var requestPacket = GnpPacket.CreateEventPacket(command, targetGnpAddress, data);
            // Sends without waiting for a reply.
            await this.gnp.SendGnProtocolPacketAsync(requestPacket);
        }

        public IPacketWaitHandle CreatePacketWaitHandle(Func<GnpPacket, bool> predicate)
        {
            return new PacketWaitHandle(this.gnp, predicate);
        }

        /// <summary>
        /// Wraps the raw packet and raises it with this wrapper as sender.
        /// </summary>
        private void Gnp_GnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs e)
        {
            var eventArgs = new GnpInputEventArgs(e.Packet);
            this.EventReceived?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// There is no null guard, so each call unsubscribes again and disposes the protocol again.
        /// </summary>
        public void Dispose()
        {
            this.gnp.GnProtocolEventPacketReceived -= this.Gnp_GnProtocolEventPacketReceived;
            this.gnp.Dispose();
        }
    }
}
