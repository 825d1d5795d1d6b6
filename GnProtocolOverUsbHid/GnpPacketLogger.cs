/*
 * Appends one timestamped line per GN packet to a log file, writing the bytes as space-separated
 * hex. A named mutex serializes writers across processes, and the packet overload rebuilds the
 * wire bytes before calling the byte overload.
 */
using System;
using System.IO;
using System.Threading;
using GnProtocol;

namespace GnProtocolOverUsbHid
{
    internal static class GnpPacketLogger
    {
        public static void LogGnpPacket(string filename, Mutex gnpLogFileMutex, string direction, byte[] packetBytes)
        {
            try
            {
                // An abandoned mutex still grants ownership, so logging continues.
                gnpLogFileMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            { }

            try
            {
                using (var writer = new StreamWriter(filename, true))
                {
                    // The file is reopened in append mode for each line: time with milliseconds,
                    // the direction tag, then the bytes.
                    writer.WriteLine(string.Format("{0} {1} {2}", DateTime.Now.ToString("HH:mm:ss.fff"), direction, BitConverter.ToString(packetBytes, 0).Replace("-", " ")));
                }
            }
            finally
            {
                gnpLogFileMutex.ReleaseMutex();
            }
        }

        public static void LogGnpPacket(string filename, Mutex gnpLogFileMutex, string direction, GnpPacket packet)
        {
            // The buffer is Length bytes: a 5-byte header, then Data from offset 5.
            byte[] bytes = new byte[packet.Length];
            bytes[0] = packet.DestinationAddress;
            bytes[1] = packet.SourceAddress;
            bytes[2] = packet.SequenceNumber;
            // The packet type is shifted into bit 6 and above and ORed with the length in the same
            // byte.
            bytes[3] = (byte)(packet.Length | ((int)packet.Type << 6));
            bytes[4] = packet.Command;
            if (packet.Data != null)
            {
                packet.Data.CopyTo(bytes, 5);
            }
            LogGnpPacket(filename, gnpLogFileMutex, direction, bytes);
        }
    }
}
