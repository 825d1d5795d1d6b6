using System;
using System.IO;
using System.Threading;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{ 
    internal static class GnpPacketLogger
    {
        public static void LogGnpPacket(string filename, Mutex gnpLogFileMutex, string direction, byte[] packetBytes)
        {
            try
            {
                try
                {
                    gnpLogFileMutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // This exception is raised when the thread owning a mutex terminates abnormally.  In the current 
                    // implementation, we want to just ignore this as the log file is a best-effort, and there really
                    // shouldn't be a reason any thread should terminate abnormally.
                }
                
                // The file is opened in append mode and closed on each call, so every writer adds
                // whole lines.
                using (StreamWriter gnpLogFile = new StreamWriter(filename, true))
                {
                    // The bytes are written as space-separated hex pairs, such as "0A 1B".
                    gnpLogFile.WriteLine(
                        $"{DateTime.Now:HH:mm:ss.fff} {direction} {BitConverter.ToString(packetBytes).Replace("-", " ")}");
                }
            }
            finally
            {
                gnpLogFileMutex.ReleaseMutex();
            }
        }

        public static void LogGnpPacket(string filename, Mutex gnpLogFileMutex, string direction, GnpPacket packet)
        {
            byte[] packetBytes = new byte[packet.Length];
            packetBytes[0] = packet.DestinationAddress;
            packetBytes[1] = packet.SourceAddress;
            packetBytes[2] = packet.SequenceNumber;
            // Length fills the low six bits and Type the top two, so Length must stay below 64.
            // For example, Length 10 with Type 1 gives 0x4A.
            packetBytes[3] = (byte) (packet.Length | ((int) packet.Type << 6));
            packetBytes[4] = packet.Command;
            // The payload follows the five header bytes, so Length must be at least 5 plus the
            // Data length. Null Data logs the header only.
            packet.Data?.CopyTo(packetBytes, 5);
            
            LogGnpPacket(filename, gnpLogFileMutex, direction, packetBytes);
        }
    }
}
