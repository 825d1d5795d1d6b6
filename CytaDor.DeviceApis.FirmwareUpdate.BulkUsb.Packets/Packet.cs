/*
 * Frame constants shared by outgoing commands and incoming messages: frame size, header length and
 * leading magic byte.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    abstract class Packet
    {
        public const int PacketSize = 512;
        public const int HeaderSize = 6;

        protected const int Magic = 0xAA;
    }
}
