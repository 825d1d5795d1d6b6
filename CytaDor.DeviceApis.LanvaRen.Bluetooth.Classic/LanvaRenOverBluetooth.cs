using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Classic;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic
{
    /// <summary>
    /// GN protocol over the serial port connection of a Bluetooth Classic device. Packets are
    /// written to the connection as they are; the bytes read from it are cut into packets by the
    /// length in each packet header. The connection is owned and disposed by this instance.
    /// </summary>
    public class LanvaRenOverBluetooth : GnProtocolBase
    {
        /// <summary>
        /// The fourth byte of a packet holds its whole length in its low six bits.
        /// </summary>
        private const int IndexOfLength = 3;
        private const int LengthMask = 0x3F;

        private readonly IBluetoothConnection connection;
        private readonly IPacketReader packetReader = new RawPacketReader();
        private readonly CancellationTokenSource receiveCancellation = new CancellationTokenSource();

        public LanvaRenOverBluetooth(IBluetoothConnection connection)
        {
            this.connection = connection;
            Task.Run(() => ReceiveAsync(receiveCancellation.Token));
        }

        protected override Task DoSendAsync(GnpPacket packet, CancellationToken cancellationToken)
        {
            return connection.WriteAsync(packet.GetBytes(), cancellationToken);
        }

        /// <summary>
        /// Runs until the device closes the connection, a read fails or this instance is disposed;
        /// replies still awaited then end at once instead of at their timeout.
        /// </summary>
        private async Task ReceiveAsync(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var header = await ReadBytesAsync(IndexOfLength + 1, cancellationToken);
                    if (header == null)
                    {
                        return;
                    }

                    var length = header[IndexOfLength] & LengthMask;
                    var rest = await ReadBytesAsync(Math.Max(0, length - header.Length), cancellationToken);
                    if (rest == null)
                    {
                        return;
                    }

                    var bytes = new byte[header.Length + rest.Length];
                    header.CopyTo(bytes, 0);
                    rest.CopyTo(bytes, header.Length);
                    OnPacketReceived(packetReader.Read(bytes));
                }
            }
            catch (Exception)
            {
                // A failed read, also the one that disposing the connection ends, closes the
                // packet stream.
            }
            finally
            {
                // After Dispose the waits are already ended with the instance.
                if (!cancellationToken.IsCancellationRequested)
                {
                    CancelWaitingReplies();
                }
            }
        }

        /// <summary>
        /// Reads exactly count bytes; null when the device closed the connection first.
        /// </summary>
        private async Task<byte[]> ReadBytesAsync(int count, CancellationToken cancellationToken)
        {
            var result = new byte[count];
            var received = 0;
            while (received < count)
            {
                var chunk = new byte[count - received];
                var read = await connection.ReadAsync(chunk, cancellationToken);
                if (read == 0)
                {
                    return null;
                }

                Array.Copy(chunk, 0, result, received, read);
                received += read;
            }

            return result;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                receiveCancellation.Cancel();
            }

            base.Dispose(disposing);
            if (disposing)
            {
                connection.Dispose();
            }
        }
    }
}
