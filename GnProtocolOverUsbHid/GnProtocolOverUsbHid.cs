/*
 * Sends GN protocol packets to a USB HID device through the 0xFF00 vendor-page output report, and
 * rebuilds incoming reports into packets. Sends run under a named global mutex, and a lock shared
 * with Dispose keeps a send from overlapping disposal. A synchronous send records its sequence
 * number, writes the report and blocks on an event. The input handler sets that event when a reply
 * with the same number arrives, and the sender turns a NACK reply into an exception. Every reply
 * and every event packet is also raised as a .NET event, and traffic can be logged to a file named
 * in the registry.
 */
using GnProtocol;
using System;
using System.Linq;
using System.Threading;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Win32;
using System.Diagnostics;

namespace GnProtocolOverUsbHid
{
    public class GnProtocolOverUsbHid : IGnProtocol, IDisposable
    {
        /// <summary>
        /// Usage id of the GN data value on vendor page 0xFF00, used for output and to filter
        /// input.
        /// </summary>
        private const int USAGE_GN_DATA = 0x01;
        /// <summary>
        /// Command byte that marks a reply as a NACK; its first data byte carries the reason.
        /// </summary>
        private const int GNP_NACK_COMMAND = 0xFE;

        /// <summary>
        /// Named mutexes with the Global prefix are shared machine-wide, so any process opening the
        /// same name is serialized with this one.
        /// </summary>
        private const string GN_PROTOCOL_SYNC_MUTEX_NAME = @"Global\Fenlario_GNProtocolSyncMutex";
        private const string GN_PROTOCOL_LOG_FILE_MUTEX_NAME = @"Global\Fenlario_GnpLogFileMutex";

        private const string GN_PROTOCOL_LOG_FILE_REGISTRY_KEY = @"HKEY_CURRENT_USER\Software\Fenlario";

        private Mutex gnProtocolSyncMutex;
        private Mutex gnpLogFileMutex;
        private ITopLevelCollection gnpTopLevelCollection;
        private readonly AutoResetEvent responseReceivedEvent;
        private readonly string gnpLogFilename;

        /// <summary>
        /// Reassembly state for a packet spread over several input reports. The flag is set when a
        /// first report announces a Length larger than itself, and dataBytesReceived counts the
        /// data bytes already copied into responsePacket.Data.
        /// </summary>
        private int responseTimeoutInMillisecs;
        private bool waitingForMorePacketData;
        private int dataBytesReceived;

        /// <summary>
        /// Last sequence number handed out; 0x00 is reserved to mean "assign one" and is never
        /// returned by GetSequenceNumber.
        /// </summary>
        private byte sequenceNumber;
        /// <summary>
        /// Sequence number the pending synchronous send waits for; replies carrying other numbers
        /// don't wake it.
        /// </summary>
        private byte sequenceNumberForReply;
        private readonly object sequenceNumberLock;
        private readonly object disposeLock;
        /// <summary>
        /// responsePacket is the packet being assembled by the input handler; replyPacket is the
        /// finished reply handed to the waiting sender.
        /// </summary>
        private GnpPacket responsePacket;
        private GnpPacket replyPacket;
        IUsbHidDevice device;

        public event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;
        public event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolReplyPacketReceived;

        /// <summary>
        /// Exposed in whole seconds but stored in milliseconds; reading truncates, so 1500 ms reads
        /// back as 1.
        /// </summary>
        public int ResponseTimeout
        {
            get
            {
                return responseTimeoutInMillisecs / 1000;
            }
            set
            {
                responseTimeoutInMillisecs = value * 1000;
            }
        }

        public GnProtocolOverUsbHid(IUsbHidDevice device)
        {
            this.sequenceNumberLock = new object();
            this.disposeLock = new object();
            // Without GN support the instance keeps no collection and no mutex, so later sends
            // throw.
            if (!device.HasGnProtocolSupport)
                return;
            this.device = device;
            this.ResponseTimeout = 5;
            this.gnProtocolSyncMutex = new Mutex(false, GN_PROTOCOL_SYNC_MUTEX_NAME);
            this.responseReceivedEvent = new AutoResetEvent(false);
            var random = new Random();
            // Random.Next excludes its upper bound, so the start lies between 0x00 and 0xFD;
            // GetSequenceNumber adds one before first use.
            this.sequenceNumber = (byte)random.Next(0x00, 0xFE);

            // Only the first collection on vendor page 0xFF00 is used; if there is none, sends
            // throw InvalidOperationException.
            this.gnpTopLevelCollection = device.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage.Id == 0xFF00);
            if (this.gnpTopLevelCollection != null)
            {
                // Incoming reports reach OnInputReceived through this subscription, which Dispose
                // removes.
                this.gnpTopLevelCollection.ValueArrayInputReceived += OnInputReceived;

                if (!this.gnpTopLevelCollection.IsOpen)
                {
                    this.gnpTopLevelCollection.Open();
                }
            }

            // GetValue gives null when the key is missing and the empty default when only the
            // value is missing; either way logging stays off and no log mutex is created.
            gnpLogFilename = (string)Registry.GetValue(GN_PROTOCOL_LOG_FILE_REGISTRY_KEY, "GnpLogFilename", "");
            if (!string.IsNullOrEmpty(gnpLogFilename))
            {
                gnpLogFileMutex = new Mutex(false, GN_PROTOCOL_LOG_FILE_MUTEX_NAME);
            }
        }

        /// <summary>
        /// Sends without waiting for a reply, but still abandons any reassembly in progress so the
        /// next report is parsed as a new packet.
        /// </summary>
        public void SendGnProtocolPacket(GnpPacket packet)
        {
            lock (this.disposeLock)
            {
                if (gnProtocolSyncMutex == null)
                {
                    throw new Exception("Device has been disposed");
                }

                if (this.gnpTopLevelCollection == null)
                {
                    throw new InvalidOperationException("Device has no GN Protocol support");
                }

                if (packet == null)
                {
                    throw new ArgumentNullException("packet");
                }

                // Packet sequence number zero will be replaced with an incremented number
                if (packet.SequenceNumber == 0x00)
                {
                    packet.SequenceNumber = this.GetSequenceNumber();
                }

                Exception exception = null;
                try
                {
                    try
                    {
                        // An AbandonedMutexException still grants ownership to this thread, so the
                        // send simply continues.
                        gnProtocolSyncMutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    { } // Not big issue, just means a thread didn't release before it self destructed

                    try
                    {
                        this.waitingForMorePacketData = false;
                        var data = GnProtocol.GnpPacketSerializer.Serialize(packet);
                        if (!string.IsNullOrEmpty(gnpLogFilename))
                        {
                            GnpPacketLogger.LogGnpPacket(gnpLogFilename, gnpLogFileMutex, "OUT", data);
                        }

                        this.gnpTopLevelCollection.SetOutputData(Usage.Get(0xFF00, USAGE_GN_DATA), data);
                    }
                    catch (Exception e)
                    {
                        // The failure is held until the finally has released the mutex, then
                        // rethrown to the caller.
                        exception = e;
                    }
                }
                finally
                {
                    gnProtocolSyncMutex.ReleaseMutex();
                }

                if (exception != null)
                {
                    throw exception;
                }
            }
        }

        public GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet)
        {
            return this.SendGnProtocolPacketAndWaitForResponse(packet, this.responseTimeoutInMillisecs);
        }

        /// <summary>
        /// Holds disposeLock and the global mutex for the whole round trip, so no other send can
        /// run until the reply arrives or the timeout expires.
        /// </summary>
        public GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet, int responseTimeoutMs)
        {
            lock (this.disposeLock)
            {
                if (this.gnProtocolSyncMutex == null)
                {
                    throw new Exception("Device has been disposed");
                }

                if (this.gnpTopLevelCollection == null)
                {
                    throw new InvalidOperationException("Device has no GN Protocol support");
                }

                if (packet == null)
                {
                    throw new ArgumentNullException("packet");
                }

                // Packet sequence number zero will be replaced with an incremented number
                if (packet.SequenceNumber == 0x00)
                {
                    packet.SequenceNumber = this.GetSequenceNumber();
                }

                Exception exception = null;
                try
                {
                    try
                    {
                        gnProtocolSyncMutex.WaitOne();
                    }
                    catch (AbandonedMutexException)
                    { } // Not big issue, just means a thread didn't release before it self destructed

                    try
                    {
                        var data = GnProtocol.GnpPacketSerializer.Serialize(packet);
                        if (!string.IsNullOrEmpty(gnpLogFilename))
                        {
                            GnpPacketLogger.LogGnpPacket(gnpLogFilename, gnpLogFileMutex, "OUT", data);
                        }

                        // Reply state is set and the event cleared before the report goes out, so
                        // a reply arriving at once finds the right number and no earlier signal is
                        // mistaken for it.
                        this.waitingForMorePacketData = false;
                        this.sequenceNumberForReply = packet.SequenceNumber;
                        this.responseReceivedEvent.Reset();
                        this.gnpTopLevelCollection.SetOutputData(Usage.Get(0xFF00, USAGE_GN_DATA), data);
                        // The input handler sets the event only for a reply with the matching
                        // number; on timeout the code falls through to TimeoutException after the
                        // mutex is released.
                        if (this.responseReceivedEvent.WaitOne(responseTimeoutMs))
                        {
                            var reply = this.replyPacket;
                            this.ConvertNackResponseToException(reply);
                            // Returning inside the try still runs the finally, which releases the
                            // mutex.
                            return reply;
                        }
                    }
                    catch (Exception e)
                    {
                        exception = e;
                    }
                }
                finally
                {
                    gnProtocolSyncMutex.ReleaseMutex();
                }

                if (exception != null)
                {
                    throw exception;
                }

                throw new TimeoutException();
            }
        }

        /// <summary>
        /// Throws a GnpNackException chosen by the first data byte when the packet is a NACK. A
        /// NACK with no data, or any other command, returns silently and is handed back as a normal
        /// reply.
        /// </summary>
        void ConvertNackResponseToException(GnpPacket packet)
        {
            if (packet == null || packet.Command != GNP_NACK_COMMAND || packet.Data == null || packet.Data.Length == 0)
                return;
            GnpNackException exception;

            // Example: a first data byte equal to GNP_NACK_ILLEGAL_ADDR throws "Illegal address";
            // a byte that matches no case gives "Unknown NACK subcommand".
            var nackSubcommand = (NackSubcommand) packet.Data[0];
            switch (nackSubcommand)
            {
                case NackSubcommand.GNP_NACK_NO_ERROR_CODE:
                    exception = new GnpNackException("No error code", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_BAD_STATE:
                    exception = new GnpNackException("Bad state", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_TRANSMIT_FAILED:
                    exception = new GnpNackException("Transmit failed", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_ILLEGAL_ADDR:
                    exception = new GnpNackException("Illegal address", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_UNKNOWN_SUB_CMD:
                    exception = new GnpNackException("Unknown subcommand", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_UNKNOWN_CMD:
                    exception = new GnpNackException("Unknown command", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_FILE_NOT_FOUND:
                    exception = new GnpNackException("File not found", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_INTERNAL_ERROR:
                    exception = new GnpNackException("Internal error", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_REPLY_ERROR:
                    exception = new GnpNackException("Reply error", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_ILLEGAL_PARAM:
                    exception = new GnpNackException("Illegal parameter", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_OUT_OF_SEQUENCE:
                    exception = new GnpNackException("Out of sequence", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_NO_SPACE:
                    exception = new GnpNackException("No space", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_ACCESS_DENIED:
                    exception = new GnpNackException("Access denied", nackSubcommand);
                    break;
                case NackSubcommand.GNP_NACK_NO_MORE_DATA:
                    exception = new GnpNackException("No more data", nackSubcommand);
                    break;
                default:
                    exception = new GnpNackException("Unknown NACK subcommand", nackSubcommand);
                    break;
            }

            if (exception != null)
                throw exception;
        }

        void OnInputReceived(object sender, HidValueArrayInputEventArgs args)
        {
            // Only usage 0x01 on page 0xFF00 carries GN data; other reports from the collection
            // are ignored.
            if (args.MainUsagePage.Id != 0xFF00 ||
                args.UsageInfo.Usage.UsagePage.Id != 0xFF00 ||
                args.UsageInfo.Usage.Id != USAGE_GN_DATA)
            {
                return;
            }

            try
            {
                if (this.waitingForMorePacketData)
                {
                    // Example: a packet of Length 100 whose Data array holds 95 bytes arrives in
                    // 64-byte reports. The first report yields 59 data bytes, and the second
                    // copies min(95 - 59, 64) = 36, reaching 95. Since 100 > 95 + 5 is false, the
                    // packet is complete.
                    var bytesToCopy = Math.Min(this.responsePacket.Data.Length - dataBytesReceived, args.Value.Length);
                    Array.Copy(args.Value, 0, this.responsePacket.Data, dataBytesReceived, bytesToCopy);
                    this.dataBytesReceived += bytesToCopy;
                    // The 5 header bytes plus the data copied so far must reach Length before the
                    // packet counts as complete.
                    this.waitingForMorePacketData = this.responsePacket.Length > this.dataBytesReceived + 5;
                }
                else
                {
                    // A report that doesn't deserialize is dropped without touching the waiting
                    // sender.
                    this.responsePacket = GnpPacketSerializer.Deserialize(args.Value);
                    if (this.responsePacket == null)
                    {
                        return;
                    }

                    this.waitingForMorePacketData = this.responsePacket.Length > args.Value.Length;
                    if (this.waitingForMorePacketData == true)
                    {
                        // The first report carries the 5-byte header, so the rest of it is data
                        // already received.
                        this.dataBytesReceived = args.Value.Length - 5;
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(gnpLogFilename))
                {
                    GnpPacketLogger.LogGnpPacket(gnpLogFilename, gnpLogFileMutex, " IN", responsePacket);
                }

                // Every reply is raised as an event, but only the one matching the pending
                // sequence number completes a synchronous send.
                if (this.responsePacket.Type == GnpPacket.PacketType.Reply)
                {
                    this.GnProtocolReplyPacketReceived?.Invoke(this, new GnProtocolPacketInputEventArgs() { Packet = this.responsePacket});

                    if (this.responsePacket.SequenceNumber == this.sequenceNumberForReply)
                    {
                        this.replyPacket = this.responsePacket;
                        this.responseReceivedEvent.Set();
                    }
                }
                else if (this.responsePacket.Type == GnpPacket.PacketType.Event)
                {
                    this.GnProtocolEventPacketReceived?.Invoke(this, new GnProtocolPacketInputEventArgs() { Packet = this.responsePacket });
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and swallowed so a malformed report doesn't propagate out
                // of the input event.
                Trace.WriteLine("GnProtocolOverUsbHid.OnInputReceived exception: " + e.Message);
            }
        }

        /// <summary>
        /// Wraps from 0xFF to 0x01, keeping 0x00 free as the "assign one" marker; the lock stops
        /// concurrent callers from getting the same number.
        /// </summary>
        byte GetSequenceNumber()
        {
            lock (this.sequenceNumberLock)
            {
                this.sequenceNumber++;
                if (this.sequenceNumber == 0x00)
                {
                    this.sequenceNumber = 0x01;
                }

                return this.sequenceNumber;
            }
        }

        /// <summary>
        /// Taking disposeLock makes Dispose wait for any send in progress, even one blocked on a
        /// reply. Afterwards the null mutex makes further sends throw.
        /// </summary>
        public void Dispose()
        {
            lock (this.disposeLock)
            {
                if (this.gnProtocolSyncMutex != null)
                {
                    this.gnProtocolSyncMutex.Close();
                    this.gnProtocolSyncMutex.Dispose();
                    this.gnProtocolSyncMutex = null;
                }
                if (this.gnpLogFileMutex != null)
                {
                    this.gnpLogFileMutex.Close();
                    this.gnpLogFileMutex.Dispose();
                    this.gnpLogFileMutex = null;
                }
                if (this.gnpTopLevelCollection != null)
                {
                    this.gnpTopLevelCollection.ValueArrayInputReceived -= this.OnInputReceived;
                    this.gnpTopLevelCollection = null;
                }
            }
        }
    }
}
