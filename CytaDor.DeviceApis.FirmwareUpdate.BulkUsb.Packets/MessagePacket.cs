/*
 * Parses one incoming frame from the device, checking its length, magic byte and message id. Only
 * MsgMd5Sum messages keep a response, the 16-byte digest that follows the header. Every other id
 * leaves the response empty, and a failed check throws ArgumentNullException or ArgumentException.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    class MessagePacket : Packet
    {
        private const int Md5Length = 16;

        public MessageId MessageId { get; }

        private readonly byte[] response = new byte[0];

        private MessagePacket(byte[] message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (message.Length < HeaderSize)
            {
                throw new ArgumentException(
                    $"A message must contain at least {HeaderSize} bytes.", nameof(message));
            }

            if (message[0] != Magic)
            {
                throw new ArgumentException("The message does not contain magic.", nameof(message));
            }

            // Only bytes 0 and 1 are examined here; the length and CRC bytes 2 to 5 are not read.
            int messageId = message[1];

            if (Enum.IsDefined(typeof(MessageId), messageId))
            {
                MessageId = (MessageId) messageId;
            }
            else
            {
                throw new ArgumentException($"Unknown message id {messageId}");
            }

            if (MessageId == MessageId.MsgMd5Sum)
            {
                // 22 is HeaderSize 6 plus the 16 digest bytes copied from offset 6.
                var minLen = 22;

                if (message.Length < minLen)
                {
                    throw new ArgumentException(
                        $"The message must contain at least {minLen} bytes.", nameof(message));
                }

                response = new byte[Md5Length];
                Array.Copy(message, HeaderSize, response, 0, Md5Length);
            }
        }

        public static MessagePacket FromBytes(byte[] message)
        {
            return new MessagePacket(message);
        }

        /// <summary>
        /// Returns the internal array itself, so a caller that modifies it changes this packet's
        /// response.
        /// </summary>
        public byte[] GetBytes()
        {
            return response;
        }

        public override string ToString()
        {
            return MessageId.ToString();
        }
    }
}
