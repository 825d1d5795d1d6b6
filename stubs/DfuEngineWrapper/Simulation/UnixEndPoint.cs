// Shared by the stand-ins that reach the headset simulator (the vendor wrappers, VcpSdkCmd and the
// Windows Runtime stand-in): the Unix socket address of the headset simulator (stubs/HeadsetSimulator).
// The .NET Framework has no Unix domain socket end point; Mono connects any end point of the Unix
// family whose address holds the path.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace HeadsetSimulation
{
    internal sealed class UnixEndPoint : EndPoint
    {
        public UnixEndPoint(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public override AddressFamily AddressFamily => AddressFamily.Unix;

        public override EndPoint Create(SocketAddress socketAddress)
        {
            var bytes = new byte[socketAddress.Size - 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = socketAddress[i + 2];
            }

            var end = Array.IndexOf(bytes, (byte)0);
            return new UnixEndPoint(Encoding.UTF8.GetString(bytes, 0, end < 0 ? bytes.Length : end));
        }

        /// <summary>
        /// sockaddr_un: the family in the first two bytes, then the path ending in a zero byte.
        /// </summary>
        public override SocketAddress Serialize()
        {
            var path = Encoding.UTF8.GetBytes(Path);
            var address = new SocketAddress(AddressFamily.Unix, 2 + path.Length + 1);
            for (var i = 0; i < path.Length; i++)
            {
                address[2 + i] = path[i];
            }

            address[2 + path.Length] = 0;
            return address;
        }

        public override string ToString() => Path;
    }
}
