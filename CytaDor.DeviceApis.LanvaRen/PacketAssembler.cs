using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// The packet assembler takes a number of data arrays and assembles a package over time.
    /// </summary>
    public class PacketAssembler
    {
        /// <summary>
        /// The minimum number of bytes that must be received before a packet header can be read.
        /// </summary>
        internal const int MinHeaderSize = 5;
        /// <summary>
        /// Only the initial capacity of the list, not a limit. A chunk handed to Append can grow
        /// the list past 64 bytes.
        /// </summary>
        const int MaxGnpSize = 64;
        /// <summary>
        /// The fourth byte of a packet carries its length.
        /// </summary>
        const int IndexOfLength = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketAssembler"/> class.
        /// </summary>
        /// <param name="header">The header with which this assembly is to start.</param>
        public PacketAssembler(GnpPacket header)
            : this(header.GetBytes())
        {
        }

        readonly List<byte> data = new List<byte>(MaxGnpSize);

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketAssembler"/> class.
        /// </summary>
        /// <param name="data">The data with which this assembly is to start.</param>
        public PacketAssembler(byte[] data)
        {
            this.data.AddRange(data);
        }

        /// <summary>
        /// Creates a new <see cref="PacketAssembler"/> from a byte array.
        /// </summary>
        /// <param name="data">The data with which this assembly is to start.</param>
        /// <returns>A <see cref="PacketAssembler"/>.</returns>
        public static PacketAssembler From(byte[] data)
        {
            return new PacketAssembler(data);
        }

        /// <summary>
        /// Gets the header of the package.
        /// </summary>
        public GnpPacket Header
        {
            get
            {
                // Needs more than MinHeaderSize bytes, the sixth holding a subcommand, unless the
                // packet is complete, so a complete five-byte packet already yields a header.
                if (this.data.Count <= MinHeaderSize && !this.IsComplete)
                {
                    return null;
                }

                // Only the header bytes are read here, so the header may be available before the
                // payload has fully arrived.
                return GnpPacket.ReadHeader(this.data);
            }
        }

        private int DataLength
        {
            get
            {
                // With no length byte received yet, there is no length to report.
                if (this.data.Count <= IndexOfLength)
                {
                    return 0;
                }

              
                // The low six bits hold the length, so it ranges from 0 to 63. For example, 0x47 &
                // 0x3F = 7. MissingBytes compares this value with every byte held, so it counts
                // the whole packet, not just the payload.
                return this.data[IndexOfLength] & 0x3F;
            }
        }
        /// <summary>
        /// Gets the amount of missing bytes. 
        /// </summary>
        public int MissingBytes
        {
            get
            {
                if (this.data.Count <= IndexOfLength)
                {
                    // Before the length byte arrives, this returns 6 as a placeholder count rather
                    // than a real one.
                    return MinHeaderSize + 1;
                }

                // A length of 10 with 7 bytes held leaves 3 missing. The value is clamped at 0
                // because a chunk may carry more bytes than the length asks for.
                return Math.Max(0, DataLength - this.data.Count);
            }
        }

        /// <summary>
        /// Gets a bool indicating whether the packet is complete.
        /// </summary>
        public bool IsComplete => this.data.Count >= MinHeaderSize && this.MissingBytes == 0;

        /// <summary>
        /// Append new data to the <see cref="PacketAssembler"/>.
        /// </summary>
        /// <param name="newData">The new data.</param>
        /// <param name="offset">The offset.</param>
        public void Append(byte[] newData, int offset)
        {
            // One assembler builds one packet. Once complete, the caller must start a new
            // assembler for the next packet.
            if (this.IsComplete)
            {
                throw new InvalidOperationException("The package has already been completed. No further data can be appended.");
            }

            // An offset equal to the length appends an empty segment. A larger offset is ignored
            // here. A negative offset makes ArraySegment throw.
            if (offset > newData.Length)
            {
                return;
            }

            // The whole remainder is kept, even bytes beyond this packet's length. Nothing is
            // split off for a following packet.
            this.data.AddRange(new ArraySegment<byte>(newData, offset, newData.Length - offset));
        }

        /// <summary>
        /// Append new data to the <see cref="PacketAssembler"/>.
        /// </summary>
        /// <param name="data">The new data.</param>
        public void Append(byte[] data) => this.Append(data, 0);

        /// <summary>
        /// Creates a <see cref="GnpPacket"/> using the current state.
        /// </summary>
        /// <returns>A new <see cref="GnpPacket"/>.</returns>
        public GnpPacket CreatePacket() => this.CreatePacket(RawPacketDataReader.Instance);

        /// <summary>
        /// Creates a <see cref="GnpPacket"/> using the current state.
        /// </summary>
        /// <param name="parser">The parser to use for reading the packet data.</param>
        /// <returns>A new <see cref="GnpPacket"/>.</returns>
        public GnpPacket CreatePacket(IPacketDataReader parser)
        {
            // Only the header size is checked here, not IsComplete.
            if (this.data.Count < MinHeaderSize)
            {
                throw new InvalidOperationException("The packet is incomplete.");
            }

            var packet = GnpPacket.Read(this.data);
            return packet.WithData(parser.Read(packet.Subcommand, packet.Type, packet.Data.GetBytes()));
        }
    }
}
