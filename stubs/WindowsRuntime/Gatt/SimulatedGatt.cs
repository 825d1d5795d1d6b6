// Part of the Windows Runtime stand-in: the GATT table of a simulated Bluetooth LE headset, and
// the channel to the headset simulator behind its GN protocol characteristic.
using HeadsetSimulation;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Simulation;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    internal static class SimulatedGatt
    {
        /// <summary>
        /// The service and characteristic that carry the GN protocol.
        /// </summary>
        public static readonly Guid GnProtocolService = new Guid("0000feff-0000-1000-8000-00805f9b34fb");
        public static readonly Guid GnProtocolCharacteristic = new Guid("8b5b80c0-ac6d-11e4-baef-0002a5d5c51b");

        /// <summary>
        /// The PnP ID's vendor id source: the vendor id is a USB one.
        /// </summary>
        private const byte UsbVendorIdSource = 0x02;

        /// <summary>
        /// Device Information (vendor, product and firmware) and, where the headset speaks it, the
        /// GN protocol service.
        /// </summary>
        public static IReadOnlyList<GattDeviceService> Services(SimulatedBluetoothDevice device)
        {
            var headset = device.Device;
            var pnpId = new byte[]
            {
                UsbVendorIdSource,
                (byte)headset.VendorId, (byte)(headset.VendorId >> 8),
                (byte)headset.ProductId, (byte)(headset.ProductId >> 8),
                0x00, 0x01,
            };
            var services = new List<GattDeviceService>
            {
                new GattDeviceService(GattServiceUuids.DeviceInformation, new[]
                {
                    new GattCharacteristic(GattCharacteristicUuids.PnpId, GattCharacteristicProperties.Read, pnpId),
                    new GattCharacteristic(GattCharacteristicUuids.SoftwareRevisionString, GattCharacteristicProperties.Read,
                        Encoding.ASCII.GetBytes(headset.FirmwareVersion)),
                }),
            };

            if (headset.SupportsGnProtocol)
            {
                // The GN protocol packets written here and the headset's answers travel to and
                // from the simulator over a GNP channel of this headset.
                services.Add(new GattDeviceService(GnProtocolService, new[]
                {
                    new GattCharacteristic(
                        GnProtocolCharacteristic,
                        GattCharacteristicProperties.WriteWithoutResponse | GattCharacteristicProperties.Write | GattCharacteristicProperties.Notify,
                        null,
                        new SimulatorGnProtocolPeer(headset.SerialNumber)),
                }));
            }

            return services;
        }
    }

    /// <summary>
    /// The headset behind the GN protocol characteristic: a "GNP\t&lt;serial&gt;" channel of the
    /// headset simulator (HEADSET_SIM_SOCKET), on which each GN packet travels, both ways, after
    /// one byte that gives its length. The channel opens with the first write or subscription and
    /// closes with the service.
    /// </summary>
    internal sealed class SimulatorGnProtocolPeer : IGattCharacteristicPeer
    {
        private readonly string serialNumber;
        private readonly object sync = new object();
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private Socket socket;
        private Action<byte[]> onValue;
        private bool disposed;

        public SimulatorGnProtocolPeer(string serialNumber)
        {
            this.serialNumber = serialNumber;
        }

        public async Task<GattCommunicationStatus> WriteAsync(byte[] value, CancellationToken cancellationToken)
        {
            if (value.Length > byte.MaxValue)
            {
                return GattCommunicationStatus.ProtocolError;
            }

            var channel = Open();
            if (channel == null)
            {
                return GattCommunicationStatus.Unreachable;
            }

            var frame = new byte[value.Length + 1];
            frame[0] = (byte)value.Length;
            value.CopyTo(frame, 1);
            await writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                channel.Send(frame);
                return GattCommunicationStatus.Success;
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                return GattCommunicationStatus.Unreachable;
            }
            finally
            {
                writeLock.Release();
            }
        }

        public GattCommunicationStatus Subscribe(Action<byte[]> onValue)
        {
            lock (sync)
            {
                this.onValue = onValue;
            }

            return Open() == null ? GattCommunicationStatus.Unreachable : GattCommunicationStatus.Success;
        }

        public void Dispose()
        {
            Socket channel;
            lock (sync)
            {
                disposed = true;
                channel = socket;
                socket = null;
            }

            channel?.Dispose();
        }

        /// <summary>
        /// The open channel, opened now if need be; null when the simulator or the headset is not
        /// there (any more).
        /// </summary>
        private Socket Open()
        {
            lock (sync)
            {
                if (disposed)
                {
                    return null;
                }

                if (socket != null)
                {
                    return socket;
                }

                var channel = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    channel.Connect(new UnixEndPoint(HeadsetSimulatorClient.SocketPath));
                    channel.Send(Encoding.ASCII.GetBytes("GNP\t" + serialNumber + "\n"));
                    if (ReadLine(channel) != "OK")
                    {
                        channel.Dispose();
                        return null;
                    }
                }
                catch (SocketException)
                {
                    channel.Dispose();
                    return null;
                }

                socket = channel;
                new Thread(() => Receive(channel)) { IsBackground = true, Name = "GNP " + serialNumber }.Start();
                return channel;
            }
        }

        /// <summary>
        /// Hands each packet of the headset to the subscriber until the channel closes.
        /// </summary>
        private void Receive(Socket channel)
        {
            try
            {
                var length = new byte[1];
                while (ReadExactly(channel, length))
                {
                    var packet = new byte[length[0]];
                    if (!ReadExactly(channel, packet))
                    {
                        break;
                    }

                    Action<byte[]> subscriber;
                    lock (sync)
                    {
                        subscriber = onValue;
                    }

                    subscriber?.Invoke(packet);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // The service was closed, or the simulator went away.
            }

            lock (sync)
            {
                if (socket == channel)
                {
                    socket = null;
                }
            }

            channel.Dispose();
        }

        /// <summary>
        /// The reply line, read a byte at a time so that no packet after it is taken.
        /// </summary>
        private static string ReadLine(Socket channel)
        {
            var line = new StringBuilder();
            var one = new byte[1];
            while (channel.Receive(one) == 1 && one[0] != (byte)'\n')
            {
                line.Append((char)one[0]);
            }

            return line.ToString();
        }

        private static bool ReadExactly(Socket channel, byte[] buffer)
        {
            var received = 0;
            while (received < buffer.Length)
            {
                var read = channel.Receive(buffer, received, buffer.Length - received, SocketFlags.None);
                if (read == 0)
                {
                    return false;
                }

                received += read;
            }

            return true;
        }
    }
}
