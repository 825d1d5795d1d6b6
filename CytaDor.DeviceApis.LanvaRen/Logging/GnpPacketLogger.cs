using System;
using System.IO;
using Microsoft.Win32;

namespace CytaDor.DeviceApis.LanvaRen.Logging
{
    /// <summary>
    /// Logs packets to the file that the registry value HKCU\Software\Fenlario\GnpLogFilename
    /// names, one line per packet, shared between processes under the GNP log file mutex. With no
    /// file named, nothing is logged.
    /// </summary>
    public static class GnpPacketLogger
    {
        private const string LogFileRegistryKey = @"HKEY_CURRENT_USER\Software\Fenlario";
        private const string LogFileRegistryValue = "GnpLogFilename";

        public static IGnpPacketLogger Create()
        {
            var filename = Registry.GetValue(LogFileRegistryKey, LogFileRegistryValue, "") as string;
            return string.IsNullOrEmpty(filename)
                ? new NoPacketLogger()
                : new FilePacketLogger(filename);
        }

        private sealed class NoPacketLogger : IGnpPacketLogger
        {
            public void LogGnpPacket(PacketDirection direction, GnpPacket packet)
            {
            }
        }

        private sealed class FilePacketLogger : IGnpPacketLogger
        {
            private readonly string filename;
            private readonly GnpMutex logFileMutex = GnpMutex.CreateLogFileMutex();

            public FilePacketLogger(string filename)
            {
                this.filename = filename;
            }

            /// <summary>
            /// Writes the time, the direction and the packet bytes in hex, e.g.
            /// "12:00:01.250 OUT 01 00 05 46 02 00".
            /// </summary>
            public void LogGnpPacket(PacketDirection direction, GnpPacket packet)
            {
                var line = $"{DateTime.Now:HH:mm:ss.fff} {(direction == PacketDirection.Out ? "OUT" : " IN")} " +
                           BitConverter.ToString(packet.GetBytes()).Replace("-", " ");
                using (logFileMutex.Enter())
                using (var writer = new StreamWriter(filename, true))
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
