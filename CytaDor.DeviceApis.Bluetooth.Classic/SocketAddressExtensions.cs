/*
 * Copies every byte of a SocketAddress, family header included, into a new array so offsets can be
 * read with BitConverter.
 */
using System.Net;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    internal static class SocketAddressExtensions
    {
        public static byte[] ToByteArray(this SocketAddress sa)
        {
            var buffer = new byte[sa.Size];
            for (var i = 0; i < sa.Size; i++)
            {
                buffer[i] = sa[i];
            }

            return buffer;
        }
    }
}
