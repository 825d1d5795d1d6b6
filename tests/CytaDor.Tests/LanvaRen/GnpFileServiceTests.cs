/*
 * Writes a 120-byte file through GnpFileService over a TestDevice that acknowledges Write packets
 * only, and checks the packet sequence. A first block names the file, and numbered next blocks
 * carry the data. Event packets get no reply from the device, so the test also shows that the
 * service does not wait for answers to them.
 */
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using Xunit;

namespace CytaDor.Tests.LanvaRen
{
    public class GnpFileServiceTests
    {
        [Fact]
        public async Task Writing_a_file_sends_a_first_block_then_numbered_next_blocks()
        {
            // Byte values 0 to 119 make every block's slice easy to check by position.
            var file = Enumerable.Range(0, 120).Select(i => (byte)i).ToArray();
            using (var device = new TestDevice(request => request.Type == PacketType.Write ? TestDevice.Ack(request) : null))
            {
                await new GnpFileService(device).WriteFileAsync(Address.HS1, "fw.bin", file, new FileWriteOptions());

                var sent = device.Sent;
                Assert.All(sent, p => Assert.Equal(FILESubcommand.WRITE, p.Subcommand));
                // The first block ends with 0, 0, 0, 120, the 120-byte length as a big-endian
                // 32-bit value, followed by the ASCII file name.
                Assert.Equal(new byte[] { 10, 0, 0, 0, 120, (byte)'f', (byte)'w', (byte)'.', (byte)'b', (byte)'i', (byte)'n' },
                    sent[0].Data.GetBytes());
                // Only the first block and the first data block go out as Write and wait for an
                // ACK. The remaining data blocks go out as Event.
                Assert.Equal(new[] { PacketType.Write, PacketType.Write, PacketType.Event, PacketType.Event },
                    sent.Select(p => p.Type).ToArray());
                // Each data block starts with 0x40 OR'd with a count and then a sequence number.
                // 56 covers 55 data bytes plus the sequence byte.
                Assert.Equal(new byte[] { 0x40 | 56, 0 }.Concat(file.Take(55)), sent[1].Data.GetBytes());
                Assert.Equal(new byte[] { 0x40 | 56, 1 }.Concat(file.Skip(55).Take(55)), sent[2].Data.GetBytes());
                // The last block holds the remaining 120 − 110 = 10 bytes, so its count is 10 + 1
                // = 11 and its sequence number is 2.
                Assert.Equal(new byte[] { 0x40 | 11, 2 }.Concat(file.Skip(110)), sent[3].Data.GetBytes());
            }
        }
    }
}
