/*
 * Opens a stream socket to a Bluetooth device's Serial Port Service and exposes it as a
 * NetworkStream. CreateAsync and Create run the same retry loop. Each attempt builds a fresh
 * socket and hands it to the matching TryCreateConnection method, which builds a BluetoothEndPoint
 * and connects. On success the socket goes to a NetworkStream that owns it. Read and write calls
 * then pass straight to that stream, and Dispose releases the stream and the socket together.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;

#pragma warning disable CA1031 // Do not catch general exception types

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    public interface IBluetoothConnection : IDisposable
    {
        NetworkStream Stream { get; }

        int Read(byte[] buffer);

        Task<int> ReadAsync(byte[] buffer);

        Task<int> ReadAsync(byte[] buffer, CancellationToken token);

        void Write(byte[] data);

        Task WriteAsync(byte[] data);

        Task WriteAsync(byte[] data, CancellationToken token);
    }

    public sealed class BluetoothConnection : IBluetoothConnection
    {
        private static readonly TimeSpan ConnectRetryDelay = TimeSpan.FromMilliseconds(50);

        private const ProtocolType Rfcomm = ProtocolType.Ggp;
        private const AddressFamily AddressFamilyBluetooth = (AddressFamily)32;

        public static async Task<BluetoothConnection> CreateAsync(BluetoothAddress address)
        {
            // Up to three attempts are made, and only SocketException is caught and retried, so
            // any other exception leaves the loop at once. If all three fail, the last
            // SocketException is rethrown.
            SocketException lastException = null;
            var attempts = 3;
            while (attempts > 0)
            {
                // A new socket is made for each attempt, because a socket whose connect failed is
                // disposed in the catch block and cannot be used again.
                var socket = new Socket(AddressFamilyBluetooth, SocketType.Stream, Rfcomm);
                try
                {
                    return await TryCreateConnectionAsync(socket, address);
                }
                catch (SocketException e)
                {
                    // The failed socket is disposed before the 50 ms pause, and the pause also
                    // follows the third failure, before the throw.
                    socket.Dispose();
                    lastException = e;
                    attempts--;

                    // Delay before trying again
                    await Task.Delay(ConnectRetryDelay);
                }
            }

            throw lastException;
        }

        /// <summary>
        /// Blocking twin of CreateAsync, with the same three attempts and 50 ms pauses, but
        /// Thread.Sleep blocks the calling thread between tries.
        /// </summary>
        public static BluetoothConnection Create(BluetoothAddress address)
        {
            SocketException lastException = null;
            var attempts = 3;
            while (attempts > 0)
            {
                var socket = new Socket(AddressFamilyBluetooth, SocketType.Stream, Rfcomm);
                try
                {
                    return TryCreateConnection(socket, address);
                }
                catch (SocketException e)
                {
                    socket.Dispose();
                    lastException = e;
                    attempts--;

                    // Delay before trying again
                    Thread.Sleep(ConnectRetryDelay);
                }
            }

            throw lastException;
        }

        private static async Task<BluetoothConnection> TryCreateConnectionAsync(Socket socket, BluetoothAddress address)
        {
            var endPoint = new BluetoothEndPoint(address, BluetoothService.SerialPortService.Id);
            await socket.ConnectAsync(endPoint);
            // ownsSocket: true ties the socket's lifetime to the stream, so disposing the
            // BluetoothConnection closes the socket too.
            return new BluetoothConnection(new NetworkStream(socket, ownsSocket: true));
        }

        private static BluetoothConnection TryCreateConnection(Socket socket, BluetoothAddress address)
        {
            var endPoint = new BluetoothEndPoint(address, BluetoothService.SerialPortService.Id);
            socket.Connect(endPoint);
            return new BluetoothConnection(new NetworkStream(socket, ownsSocket: true));
        }

        internal BluetoothConnection(NetworkStream stream)
        {
            Stream = stream;
        }

        public NetworkStream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }

        public int Read(byte[] buffer)
        {
            // Returns how many bytes arrived, which may be fewer than buffer.Length; 0 means the
            // peer closed the stream.
            return Stream.Read(buffer, 0, buffer.Length);
        }

        public Task<int> ReadAsync(byte[] buffer)
        {
            return ReadAsync(buffer, CancellationToken.None);
        }

        public Task<int> ReadAsync(byte[] buffer, CancellationToken token)
        {
            return Stream.ReadAsync(buffer, 0, buffer.Length, token);
        }

        public void Write(byte[] data)
        {
            Stream.Write(data, 0, data.Length);
        }

        public Task WriteAsync(byte[] data)
        {
            return WriteAsync(data, CancellationToken.None);
        }

        public Task WriteAsync(byte[] data, CancellationToken token)
        {
            return Stream.WriteAsync(data, 0, data.Length, token);
        }
    }
}
