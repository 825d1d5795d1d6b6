/*
 * Extension methods that read identity data from a device at an address. Each one sends a single
 * IDENT read packet, awaits the reply and decodes its data as a product id, a parsed serial number
 * or firmware version, or a name.
 */
using System;
using System.Threading.Tasks;

using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.LanvaRen.Extensions
{
	public static class CommandExtensions
	{
		public static async Task<ProductId> ReadProductIdAsync(this IGnProtocol gnp, Address address)
		{
			var packet = GnpPacket.CreateReadPacket(IDENTSubcommand.PID, address);
			var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet);
			// Little-endian 16-bit value: byte 0 is low and byte 1 is high, so 0x34, 0x12 give
			// 0x1234, which is 4660.
			return new ProductId(response.Data[0] + 256 * response.Data[1]);
		}

		public static async Task<SerialNumber> ReadSerialNumberAsync(this IGnProtocol gnp, Address address)
		{
			var packet = GnpPacket.CreateReadPacket(IDENTSubcommand.ID, address);
			var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet);
			
			// The text is cut at the first null byte before parsing; the firmware version is
			// decoded the same way.
			return SerialNumber.Parse(AsciiString.From(response.Data, StringProperties.NullTerminated).Value);
		}

		public static async Task<FirmwareVersion> ReadFirmwareVersionAsync(this IGnProtocol gnp, Address address)
		{
			var packet = GnpPacket.CreateReadPacket(IDENTSubcommand.VERSION, address);
			var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet);
			
			return FirmwareVersion.Parse(AsciiString.From(response.Data, StringProperties.NullTerminated).Value);
		}

		public static async Task<string> ReadNameAsync(this IGnProtocol gnp, Address address)
		{
			var packet = GnpPacket.CreateReadPacket(IDENTSubcommand.NAME, address);
			var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet);

			// Unlike the serial and version reads, no NullTerminated option is passed, and the
			// reply is read as UTF-8.
			return Utf8String.From(response.Data).Value;
		}
	}
}
