/*
 * Event data that wraps a received GNP packet and exposes only its subcommand and payload; the
 * packet itself stays private.
 */
using System;
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class GnpInputEventArgs : EventArgs
    {
        private readonly GnpPacket packet;

        public GnpInputEventArgs(GnpPacket packet)
        {
            this.packet = packet;
        }

        public Subcommand Subcommand => packet.Subcommand;
        public PacketData Data => packet.Data;
    }
}
