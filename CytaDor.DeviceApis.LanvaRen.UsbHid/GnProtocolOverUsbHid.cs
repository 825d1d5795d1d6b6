using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    /// <summary>
    /// Provides operations for sending and receiving GN Protocol data via USB HID.
    /// </summary>
    public class GnProtocolOverUsbHid : MutexBasedGnProtocolBase
    {
        /// <summary>
        /// Used only for errors raised while handling input reports, since those run on the
        /// device's event thread and cannot surface to a caller.
        /// </summary>
        private readonly ILogger logger;
        private readonly GnpTopLevelCollection gnpTlc;
        private readonly IPacketDataReader dataReader;
        /// <summary>
        /// Holds a packet that is still being rebuilt from several input reports; null means the
        /// next GN data report starts a new packet.
        /// </summary>
        private PacketAssembler packetAssembler;
        /// <summary>
        /// Guards packetAssembler so that reports arriving on different threads do not interleave
        /// their fragments.
        /// </summary>
        private readonly object receiveLock = new object();

        /// <summary>
        /// Constructs a new GN Protocol on USB HID using specified USB HID device.
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="device">USB HID device.</param>
        public GnProtocolOverUsbHid(ILogger logger, IUsbHidDevice device)
            : this(logger, device, new GnpMutexOptions())
        {
        }

        /// <summary>
        /// Constructs a new GN Protocol on USB HID using specified USB HID device.
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="device">USB HID device.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid(ILogger logger, IUsbHidDevice device, GnpMutexOptions options)
            : this(logger, device, new RawPacketDataReader(), options)
        {
        }

        /// <summary>
        /// Constructs a new GN Protocol on USB HID using specified USB HID device.
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="device">USB HID device.</param>
        /// <param name="dataReader">Packet data reader.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid(ILogger logger, IUsbHidDevice device, IPacketDataReader dataReader, GnpMutexOptions options)
            : this(logger, device.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == UsagePage.GnProtocol), dataReader, options)
        {
        }

        /// <summary>
        /// Constructs a new GN Protocol on USB HID using specified USB HID device.
        /// </summary>
        /// <param name="logger">Logger to use.</param>
        /// <param name="gnpTlc">GNP top level collection.</param>
        /// <param name="dataReader">Packet data reader.</param>
        /// <param name="options">Mutex options.</param>
        public GnProtocolOverUsbHid(
            ILogger logger, ITopLevelCollection gnpTlc, IPacketDataReader dataReader, GnpMutexOptions options)
            : this(logger, new NotOwnedTlc(gnpTlc), dataReader, options)
        {
        }

        /// <summary>
        /// Every public constructor ends here; the wrapper decides whether disposing this object
        /// also disposes the underlying device.
        /// </summary>
        internal GnProtocolOverUsbHid(
            ILogger logger, GnpTopLevelCollection gnpTlc, IPacketDataReader dataReader, GnpMutexOptions options)
            : base(options)
        {
            this.logger = logger;
            // The device constructor passes null when no collection has the GN Protocol usage
            // page, so that case fails here before any subscription is made.
            this.gnpTlc = gnpTlc ?? throw new ArgumentNullException(nameof(gnpTlc));
            this.dataReader = dataReader;

            // Suscribe to tlc data input received
            gnpTlc.DataInputReceived += OnInputReceived;

            // Open USB HID device
            gnpTlc.Open();
        }

        /// <inheritdoc />
        protected override Task DoSendAsync(GnpPacket packet, CancellationToken cancellationToken)
        {
            // Send packet bytes 
            this.packetAssembler = null;
            // A new send drops any partly assembled reply, so fragments left from an earlier
            // exchange cannot be merged into the answer to this packet.
            byte[] packetData = packet.GetBytes();
            // The returned call is not awaited, so the task completes once the write has been
            // started, and a failure in the write is not reported through this task.
            this.gnpTlc.SetOutputDataAsync(packetData);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when there is a new input event received.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="args">Event parameters.</param>
        private void OnInputReceived(object sender, InputDataEventArgs args)
        {
            // Reports with other usages on the same collection are ignored and never reach the
            // assembler.
            if (!IsGnpData(args))
            {
                return;
            }

            try
            {
                GnpPacket receivedPacket;

                // Only assembly runs under the lock; the finished packet is delivered after the
                // lock is released, so handlers cannot block assembly of later reports.
                lock (this.receiveLock)
                {
                    // Assemble packet
                    if (this.packetAssembler == null)
                    {
                        this.packetAssembler = PacketAssembler.From(args.Value);
                    }
                    else
                    {
                        this.packetAssembler.Append(args.Value);
                    }

                    if (!this.packetAssembler.IsComplete)
                    {
                        // More reports are needed; the partial state stays in packetAssembler
                        // until the packet is complete or the next send resets it.
                        return;
                    }

                    // Create packet
                    receivedPacket = this.packetAssembler.CreatePacket(this.dataReader);
                    // Reset before delivery so that the next report starts a fresh packet.
                    this.packetAssembler = null;
                }

                OnPacketReceived(receivedPacket);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so that a malformed report or a failing
                // handler cannot break the device's input event source.
                this.logger.LogError(ex, "Failed when receiving GN Protocol Data.");
            }
        }

        /// <summary>
        /// Returns <see langword="true"/> if specified report contains GN Protocol Data.
        /// </summary>
        /// <param name="args">Received report data.</param>
        private static bool IsGnpData(InputDataEventArgs args) => args.Usage == Usage.GnProtocol.GnData;

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // The base is disposed first, then the device collection is unsubscribed and disposed;
            // for a collection the caller owns, only the event wiring is removed.
            base.Dispose(disposing);

            if (disposing)
            {
                this.gnpTlc.DataInputReceived -= this.OnInputReceived;
                this.gnpTlc.Dispose();
            }
        }
    }
}
