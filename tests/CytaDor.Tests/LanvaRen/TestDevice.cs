using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.Tests.LanvaRen
{
    /// <summary>
    /// A GN protocol transport whose device answers each sent packet with the bytes that
    /// <c>answer</c> gives (none for silence); the answer is decoded from bytes as a real
    /// transport would.
    /// </summary>
    internal sealed class TestDevice : GnProtocolBase
    {
        private readonly Func<GnpPacket, byte[]> answer;

        public TestDevice(Func<GnpPacket, byte[]> answer)
        {
            this.answer = answer;
        }

        public List<GnpPacket> Sent { get; } = new List<GnpPacket>();

        protected override Task DoSendAsync(GnpPacket packet, CancellationToken cancellationToken)
        {
            Sent.Add(packet);
            var reply = answer(packet);
            if (reply != null)
            {
                OnPacketReceived(GnpPacket.Read(reply));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// An ACK reply: 5 header bytes, command 0xFF, no subcommand.
        /// </summary>
        public static byte[] Ack(GnpPacket request) =>
            new byte[] { request.Source, request.Destination, request.PacketId.Value, (byte)((byte)PacketType.Reply | 5), 0xFF };
    }
}
