/*
 * Represents one protocol packet and converts it to and from its wire form. That form is
 * destination, source, packet id, and a byte with the type in its top two bits and the total
 * length in its low six. Then come the command, the subcommand when present, and the data.
 * Factories build outgoing packets from the PC address with an unset id. ReadHeader yields only a
 * data length placeholder, which Read replaces with the real bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.LanvaRen.DataTypes;

namespace CytaDor.DeviceApis.LanvaRen
{
    public class GnpPacket
    {
        private const byte DefaultHeaderSize = 6;

        public GnpPacket(Address destination, Address source,
            PacketId packetId, PacketType type,
            Subcommand subcommand, PacketData data)
        {
            Destination = destination;
            Source = source;
            Type = type;
            Subcommand = subcommand;
            PacketId = packetId;
            Data = data;
        }

        public GnpPacket(Address destination, Address source,
            PacketId packetId, PacketType type,
            Subcommand subcommand)
            : this(destination, source, packetId, type, subcommand, PacketData.Empty)
        {
        }

        public static GnpPacket CreateReadPacket(Subcommand subcommand, Address destination) =>
            CreateReadPacket(subcommand, destination, PacketData.Empty);

        public static GnpPacket CreateReadPacket(Subcommand subcommand, Address destination, PacketData data) =>
            new GnpPacket(destination, Address.PC, PacketId.Unset(), PacketType.Read, subcommand, data);

        public static GnpPacket CreateWritePacket(Subcommand subcommand, Address destination) =>
            CreateWritePacket(subcommand, destination, PacketData.Empty);

        public static GnpPacket CreateWritePacket(Subcommand subcommand, Address destination, PacketData data) =>
            new GnpPacket(destination, Address.PC, PacketId.Unset(), PacketType.Write, subcommand, data);

        public static GnpPacket CreateEventPacket(Subcommand subcommand, Address destination) =>
            CreateEventPacket(subcommand, destination, PacketData.Empty);

        public static GnpPacket CreateEventPacket(Subcommand subcommand, Address destination, PacketData data) =>
            new GnpPacket(destination, Address.PC, PacketId.Unset(), PacketType.Event, subcommand, data);

        public static GnpPacket Read(byte[] bytes) => Read(bytes as IReadOnlyList<byte>);

        /// <summary>
        /// Copies no more than the declared data length and no more than the buffer holds past the
        /// header. A short buffer therefore gives truncated data instead of an error: a header
        /// declaring 4 data bytes, followed by only 2, yields 2 bytes.
        /// </summary>
        public static GnpPacket Read(IReadOnlyList<byte> bytes)
        {
            var packet = ReadHeader(bytes);
            if (packet.Data.Length == 0) return packet;
            var available = bytes.Count - packet.HeaderSize;
            var require = Math.Min(packet.Data.Length, available);
            var data = require > 0
                ? bytes.Skip(packet.HeaderSize)
                    .Take(require)
                    .ToArray()
                : Array.Empty<byte>();
            return packet.WithData(new Raw(data));
        }

        public static GnpPacket ReadHeader(byte[] bytes) => ReadHeader(bytes as IReadOnlyList<byte>);

        /// <summary>
        /// Needs at least five bytes, and a sixth when the length field is above 5.
        /// </summary>
        public static GnpPacket ReadHeader(IReadOnlyList<byte> bytes)
        {
            var destination = Address.Get(bytes[0]);
            var source = Address.Get(bytes[1]);
            var packetId = new PacketId(bytes[2]);
            var packetType = (PacketType)(byte)(bytes[3] & 0xC0);
            var length = (bytes[3] & 0x3F);
            var command = Command.Get(bytes[4]);
            byte headerSize = DefaultHeaderSize;
            Subcommand subcommand = new EmptySubcommand(command);
            // ACK packets, and packets whose length leaves no room for a subcommand byte, get a
            // five-byte header and an EmptySubcommand. Example: a length of 9 with a non-ACK
            // command gives a six-byte header and 3 data bytes.
            if (command != Command.ACK && length > (headerSize - 1))
            {
                subcommand = command.GetSubcommand(bytes[5]);
            }
            else
            {
                headerSize--;
            }

            // Clamped at zero, so a length field smaller than the header yields no data instead of
            // a negative size.
            var dataLength = Math.Max(0, length - headerSize);
            PacketData data = dataLength == 0 ? PacketData.Empty : new EmptyData((byte) dataLength);

            return new GnpPacket(destination, source,
                packetId, packetType,
                subcommand, data);
        }

        public GnpPacket WithData(PacketData data) => new GnpPacket(Destination, Source, PacketId, Type, Subcommand, data);

        public GnpPacket ForwardTo(Address newDestination) => new GnpPacket(newDestination, Source, PacketId, Type, Subcommand, Data);

        public byte[] GetBytes()
        {
            var bytes = new byte[Length];
            bytes[0] = Destination;
            bytes[1] = Source;
            bytes[2] = PacketId.Value;
            // Length must stay at most 63 to fit the six low bits. Example: a subcommand plus 2
            // data bytes gives a Length of 8, which is OR'd under the type bits.
            bytes[3] = (byte) ((byte) Type | Length);
            bytes[4] = (byte) Command.Id;
            // ACK packets and empty subcommands write no byte at index 5. For an empty subcommand
            // HeaderSize is 5, so the data begins there.
            if (Command != Command.ACK && !Subcommand.IsEmpty)
            {
                bytes[5] = (byte) Subcommand.Id;
            }

            if (Data.Length > 0)
            {
                Data.GetBytes().CopyTo(bytes, HeaderSize);
            }

            return bytes;
        }
        
        public int HeaderSize => Subcommand.IsEmpty ? DefaultHeaderSize - 1 : DefaultHeaderSize;

        public Address Destination { get; private set; }
        public Address Source { get; private set; }
        public PacketType Type { get; }
        public Subcommand Subcommand { get; }
        /// <summary>
        /// Recomputed from the subcommand and the current data rather than read from a header, so
        /// WithData changes it.
        /// </summary>
        public byte Length => (byte) (HeaderSize + Data.Length);
        public PacketId PacketId { get; }
        public Command Command => Subcommand.Command;

        public PacketData Data { get; }

        /// <summary>
        /// Swaps source and destination and keeps the packet id and subcommand, so the reply
        /// carries the request's id.
        /// </summary>
        public GnpPacket CreateReply(PacketData data) => new GnpPacket(Source, Destination, PacketId,PacketType.Reply, Subcommand, data);

        public override string ToString() => $"Cmd: 0x{Command.Id:X02}, Subcmd: 0x{Subcommand.Id:X02}, " +
                                             $"DstAddr: {Destination}, SrcAddr: {Source}, Type: {Type}";
    }
}
