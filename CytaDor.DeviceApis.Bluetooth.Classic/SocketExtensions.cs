/*
 * Connects a socket to a Bluetooth endpoint and retries on socket errors. Both the async and
 * blocking versions make up to three attempts, pause 50 ms after each failure, then rethrow the
 * last failure.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    internal static class SocketExtensions
    {
        public static async Task TryConnectAsync(this Socket socket, BluetoothEndPoint ep)
        {
            SocketException lastException = null;
            // There are three attempts in total, and the pause also follows the third failure,
            // before the throw.
            int attempts = 3;
            while (attempts > 0)
            {
                try
                {
                    await socket.ConnectAsync(ep);
                    return;
                }
                catch (SocketException ex)
                {
                    // Only SocketException is retried; any other exception escapes on the first
                    // attempt.
                    lastException = ex;
                    attempts--;
                    await Task.Delay(50);
                }
            }
            // Reached only after all three attempts fail, so lastException is non-null here.
            throw lastException;
        }

        public static void TryConnect(this Socket socket, BluetoothEndPoint ep)
        {
            SocketException lastException = null;
            int attempts = 3;
            while (attempts > 0)
            {
                try
                {
                    socket.Connect(ep);
                    return;
                }
                catch (SocketException ex)
                {
                    lastException = ex;
                    attempts--;
                    // Blocks the calling thread, unlike the awaited delay in TryConnectAsync.
                    Thread.Sleep(50);
                }
            }

            throw lastException;
        }
    }
}
