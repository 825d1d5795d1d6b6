/*
 * Drives GnProtocolBase through TestDevice, which answers each sent packet from a callback. The
 * three tests cover the three outcomes of a read: a reply with data, a NACK reply and no reply at
 * all. The answer bytes are decoded with GnpPacket.Read before the base class sees them, so
 * encoding and decoding take part as well.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using Xunit;

namespace CytaDor.Tests.LanvaRen
{
    public class GnProtocolBaseTests
    {
        [Fact]
        public async Task A_read_returns_the_data_of_the_reply()
        {
            // CreateReply builds the reply that matches the request. Read must hand back only its
            // payload, the two raw bytes.
            using (var device = new TestDevice(request => request.CreateReply(new Raw(new byte[] { 0x34, 0x12 })).GetBytes()))
            {
                var data = await device.Read(IDENTSubcommand.PID, Address.HS1);

                Assert.Equal(new byte[] { 0x34, 0x12 }, data.GetBytes());
            }
        }

        [Fact]
        public async Task A_NACK_reply_becomes_a_GnpNackException_with_its_subcommand()
        {
            // The reply echoes the request's addresses and packet id but carries a NACK
            // subcommand. The base class must turn this into GnpNackException rather than return
            // data.
            using (var device = new TestDevice(request => new GnpPacket(request.Source, request.Destination, request.PacketId,
                       PacketType.Reply, NACKSubcommand.UNKNOWN_SUB_CMD).GetBytes()))
            {
                var error = await Assert.ThrowsAsync<GnpNackException>(() => device.Read(IDENTSubcommand.PID, Address.HS1));

                Assert.Equal(NACKSubcommand.UNKNOWN_SUB_CMD, error.Nack);
            }
        }

        [Fact]
        public async Task Silence_ends_in_a_timeout()
        {
            // Returning null makes TestDevice stay silent. The 200 ms ResponseTimeout keeps the
            // wait for TimeoutException short.
            using (var device = new TestDevice(request => null) { ResponseTimeout = TimeSpan.FromMilliseconds(200) })
            {
                await Assert.ThrowsAsync<TimeoutException>(() => device.Read(IDENTSubcommand.PID, Address.HS1));
            }
        }
    }
}
