// Stand-in for the MeltaFen Bria softphone's API endpoint (wss://cpclientapi.softphone.com:9002 on
// a Windows machine with Bria): a plain ws:// server on 127.0.0.1 that carries one API message per
// text frame. Mono's HttpListener does not accept WebSocket upgrades, so the handshake and framing
// (RFC 6455, text, close and ping frames) are done here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace BriaApi
{
    internal sealed class WebSocketServer
    {
        private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        private readonly TcpListener listener;
        private readonly List<Connection> connections = new List<Connection>();

        public WebSocketServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>
        /// Called with the connection and the text of each message received.
        /// </summary>
        public event Action<Connection, string> MessageReceived;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public void Start()
        {
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "accept" }.Start();
        }

        /// <summary>
        /// Sends the message to every connected client.
        /// </summary>
        public void Broadcast(string message)
        {
            Connection[] all;
            lock (connections)
            {
                all = connections.ToArray();
            }

            foreach (var connection in all)
            {
                connection.Send(message);
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true, Name = "client" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            var connection = new Connection(client.GetStream());
            try
            {
                if (!Handshake(client.GetStream()))
                {
                    client.Close();
                    return;
                }

                Console.WriteLine("client connected");
                lock (connections)
                {
                    connections.Add(connection);
                }

                string message;
                while ((message = connection.Receive()) != null)
                {
                    MessageReceived?.Invoke(connection, message);
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                lock (connections)
                {
                    connections.Remove(connection);
                }

                client.Close();
                Console.WriteLine("client disconnected");
            }
        }

        /// <summary>
        /// Only the Sec-WebSocket-Key header is looked at here; the request line and the Upgrade,
        /// Connection and Sec-WebSocket-Version headers go unchecked, whereas RFC 6455 has a server
        /// answer a request lacking them with an error such as 400 and stop the handshake.
        /// </summary>
        private static bool Handshake(Stream stream)
        {
            // Read the request up to the blank line, byte by byte, so no frame data is consumed.
            var request = new StringBuilder();
            while (!request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return false;
                }

                request.Append((char)b);
            }

            string key = null;
            foreach (var line in request.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring("Sec-WebSocket-Key:".Length).Trim();
                }
            }

            if (key == null)
            {
                var refusal = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                stream.Write(refusal, 0, refusal.Length);
                return false;
            }

            string accept;
            using (var sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + AcceptGuid)));
            }

            var response = Encoding.ASCII.GetBytes(
                "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
                "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
            return true;
        }

        internal sealed class Connection
        {
            private readonly Stream stream;
            private readonly object writeLock = new object();

            public Connection(Stream stream)
            {
                this.stream = stream;
            }

            public void Send(string message)
            {
                try
                {
                    WriteFrame(0x1, Encoding.UTF8.GetBytes(message));
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }

            /// <summary>
            /// The next text message, or null when the client closed the connection.
            /// </summary>
            public string Receive()
            {
                var message = new MemoryStream();
                while (true)
                {
                    int first = ReadByte();
                    int second = ReadByte();
                    bool fin = (first & 0x80) != 0;
                    int opcode = first & 0x0F;
                    // An unmasked client frame is read as is, because the all-zero mask leaves its
                    // payload unchanged; RFC 6455 instead requires a server to close the
                    // connection on any unmasked frame from a client.
                    bool masked = (second & 0x80) != 0;
                    long length = second & 0x7F;
                    if (length == 126)
                    {
                        length = (ReadByte() << 8) | ReadByte();
                    }
                    else if (length == 127)
                    {
                        length = 0;
                        for (int i = 0; i < 8; i++)
                        {
                            length = (length << 8) | (uint)ReadByte();
                        }
                    }

                    var mask = masked ? ReadBytes(4) : new byte[4];
                    var payload = ReadBytes((int)length);
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }

                    // Opcodes other than close, ping and pong, binary included, fall through and
                    // are joined into the message, which is then decoded as UTF-8 text; RFC 6455
                    // keeps binary data apart from text messages.
                    switch (opcode)
                    {
                        case 0x8:
                            WriteFrame(0x8, payload);
                            return null;
                        case 0x9:
                            WriteFrame(0xA, payload);
                            continue;
                        case 0xA:
                            continue;
                    }

                    message.Write(payload, 0, payload.Length);
                    if (fin)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }

            private void WriteFrame(int opcode, byte[] payload)
            {
                var header = new MemoryStream();
                header.WriteByte((byte)(0x80 | opcode));
                if (payload.Length < 126)
                {
                    header.WriteByte((byte)payload.Length);
                }
                else if (payload.Length <= 0xFFFF)
                {
                    header.WriteByte(126);
                    header.WriteByte((byte)(payload.Length >> 8));
                    header.WriteByte((byte)payload.Length);
                }
                else
                {
                    header.WriteByte(127);
                    for (int i = 7; i >= 0; i--)
                    {
                        header.WriteByte((byte)((long)payload.Length >> (8 * i)));
                    }
                }

                lock (writeLock)
                {
                    header.WriteTo(stream);
                    stream.Write(payload, 0, payload.Length);
                    stream.Flush();
                }
            }

            private int ReadByte()
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("connection closed");
                }

                return b;
            }

            private byte[] ReadBytes(int count)
            {
                var bytes = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = stream.Read(bytes, read, count - read);
                    if (n <= 0)
                    {
                        throw new IOException("connection closed");
                    }

                    read += n;
                }

                return bytes;
            }
        }
    }
}
