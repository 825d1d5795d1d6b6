/*
 * Encodes one packet, feeds its bytes to PacketAssembler in three uneven pieces and checks that
 * the rebuilt packet equals the original field by field and byte for byte.
 */
using System.Linq;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using Xunit;

namespace CytaDor.Tests.LanvaRen
{
    public class GnpPacketTests
    {
        [Fact]
        public void A_packet_split_into_chunks_is_reassembled_by_the_PacketAssembler()
        {
            var data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            // The constructor takes the destination first: HS1 is read back as Destination and PC
            // as Source.
            var packet = new GnpPacket(Address.HS1, Address.PC, new PacketId(7), PacketType.Write, FILESubcommand.WRITE, new Raw(data));
            var bytes = packet.GetBytes();

            // The first piece is only 3 bytes, so the assembler must start from a partial header.
            var assembler = PacketAssembler.From(bytes.Take(3).ToArray());
            assembler.Append(bytes.Skip(3).Take(10).ToArray());
            Assert.False(assembler.IsComplete);
            // After 3 + 10 = 13 bytes, MissingBytes must equal the encoded length minus 13, so the
            // total length is known from the header alone.
            Assert.Equal(bytes.Length - 13, assembler.MissingBytes);
            assembler.Append(bytes.Skip(13).ToArray());
            Assert.True(assembler.IsComplete);

            var read = assembler.CreatePacket();
            Assert.Equal(Address.HS1, read.Destination);
            Assert.Equal(Address.PC, read.Source);
            Assert.Equal(new PacketId(7), read.PacketId);
            Assert.Equal(PacketType.Write, read.Type);
            Assert.Equal(FILESubcommand.WRITE, read.Subcommand);
            Assert.Equal(data, read.Data.GetBytes());
            // Re-encoding the rebuilt packet must reproduce the original bytes exactly.
            Assert.Equal(bytes, read.GetBytes());
        }
    }
}
