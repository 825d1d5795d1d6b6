using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// A <see cref="PacketStream"/> is a device that generate new <see cref="GnpPacket"/> whenever one is received.
    /// </summary>
    public abstract class PacketStream
    {
        /// <summary>
        /// Serializes concurrent OnDataReceived calls so that only one chunk at a time touches the
        /// partial packet.
        /// </summary>
        private readonly object assemblerLock;
        private PacketAssembler packetAssembler;
        private IPacketDataReader dataParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketStream"/> class.
        /// </summary>
        /// <param name="parser">The parser to used for reading the packet data.</param>
        protected PacketStream(IPacketDataReader parser)
        {
            this.dataParser = parser;
            this.assemblerLock = new object();
            // By default, a first chunk shorter than five bytes still starts a packet.
            this.AllowIncompleteHeaders = true;
        }

        /// <summary>
        /// Occurs when a new <see cref="GnpPacket"/> has been created.
        /// </summary>
        public event EventHandler<GnProtocolPacketInputEventArgs> PacketReceived;

        /// <summary>
        /// Gets a bool indicating whether or not to allow header data (less than five bytes) to be sent to the <see cref="PacketReceived"/> event.
        /// If this is set to false, such data is ignored.
        /// </summary>
        protected bool AllowIncompleteHeaders { get; set; }

        /// <summary>
        /// Starts this <see cref="PacketStream"/>.
        /// </summary>
        public virtual void Start() { }

        /// <summary>
        /// Stops this <see cref="PacketStream"/>.
        /// </summary>
        public virtual void Stop() { }

        /// <summary>
        /// Gets a value indicating whether this stream has a partial package (i.e. more data need to arrive before the package is complete).
        /// </summary>
        protected bool HasPartialPackage => this.packetAssembler != null;

        /// <summary>
        /// Gets the missing bytes from the current partial packet.
        /// </summary>
        protected int MissingBytes => this.packetAssembler?.MissingBytes ?? 0;

        /// <summary>
        /// Called when data has been received.
        /// </summary>
        /// <param name="data">The data.</param>
        protected void OnDataReceived(byte[] data)
        {
            GnpPacket package = null;

            lock (this.assemblerLock)
            {
                if (this.packetAssembler == null)
                {
                    // This applies only when no packet is in progress. Short chunks that continue
                    // a partial packet are always appended.
                    if (!this.AllowIncompleteHeaders && data.Length < PacketAssembler.MinHeaderSize)
                    {
                        return;
                    }
                    this.packetAssembler = PacketAssembler.From(data);
                }
                else
                {
                    // The assembler is reset as soon as it completes, so Append here never meets a
                    // completed packet.
                    this.packetAssembler.Append(data);
                }

                // Surplus bytes in the chunk that finishes a packet are not carried into a new
                // assembler.
                if (this.packetAssembler.IsComplete)
                {
                    // With no subscribers, the packet is never built, but the buffered bytes are
                    // still discarded below.
                    if (this.PacketReceived != null)
                    {
                        package = this.packetAssembler.CreatePacket(this.dataParser);
                    }

                    // The next chunk starts a fresh packet.
                    this.packetAssembler = null;
                }
            }

            // The event is raised outside the lock, so handlers can take time or send data without
            // blocking the receive path.
            if (package != null)
            {
                // The null check is repeated because subscribers may detach between building the
                // packet and raising the event.
                this.PacketReceived?.Invoke(this, new GnProtocolPacketInputEventArgs(package));
            }
        }
    }
}
