/*
 * Ready-made GNP packet templates for reading and writing status, configuration and device
 * settings. Each field is one shared instance created once, so a caller that changes its
 * properties or its Data array changes it for every other user. Matching read and write packets
 * share their first data byte, and the write adds bytes after it.
 */
namespace UsbHidTelephonyDevice
{
    using GnProtocol;
    using System;


    internal static class GnpCommands
    {
        public static readonly GnpPacket GnpStatusUsbStateRead = new GnpPacket {
            Command = (byte) GnpCommand.STATUS,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1] { 0x00 }
        };

        /// <summary>
        /// There is no matching read packet here; the write carries three data bytes.
        /// </summary>
        public static readonly GnpPacket GnpStatusCallerIdWrite = new GnpPacket {
            Command = (byte) GnpCommand.STATUS,
            Type = GnpPacket.PacketType.Write,
            Data = new byte[3] { 0x01, 0x00, 0x00 }
        };

        public static readonly GnpPacket GnpStatusBusyStateRead = new GnpPacket {
            Command = (byte) GnpCommand.STATUS,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1] { 0x08 }
        };

        /// <summary>
        /// The leading byte matches GnpStatusBusyStateRead and is followed by one byte, which is
        /// zero in this template.
        /// </summary>
        public static readonly GnpPacket GnpStatusBusyStateWrite = new GnpPacket {
            Command = (byte) GnpCommand.STATUS,
            Type = GnpPacket.PacketType.Write,
            Data = new byte[2] { 0x08, 0x00 }
        };

        public static readonly GnpPacket GnpConfigPreferredSoftphoneRead = new GnpPacket {
            Command = (byte)GnpCommand.CONFIG,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1] { 0x22 }
        };

        /// <summary>
        /// The second byte is fixed at 7 in this template, so sending any other value needs a
        /// different packet.
        /// </summary>
        public static readonly GnpPacket GnpConfigPreferredSoftphoneWrite = new GnpPacket {
            Command = (byte)GnpCommand.CONFIG,
            Type = GnpPacket.PacketType.Write,
            Data = new byte[2] { 0x22, 7 }
        };

        public static readonly GnpPacket GnpDeviceGetConfigModePermissionRead = new GnpPacket {
            Command = (byte)GnpCommand.DEVICE,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1] { 0x11 } // GN extension
        };

        /// <summary>
        /// Unlike the other pairs, this write uses a different first byte from the read above it.
        /// </summary>
        public static readonly GnpPacket GnpDeviceEndConfigModePermissionWrite = new GnpPacket {
            Command = (byte)GnpCommand.DEVICE,
            Type = GnpPacket.PacketType.Write,
            Data = new byte[1] { 0x12 } // GN extension
        };
        
        public static readonly GnpPacket GnpStatusHsBatteryRead = new GnpPacket {
            Command = (byte)GnpCommand.STATUS,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1] { 0x02 }
        };
    }
}
