// Stand-in for Windows.Devices.Bluetooth.GenericAttributeProfile.GattCharacteristic (Windows
// Runtime): a characteristic of a simulated Bluetooth LE headset. Without a peer it keeps its
// value in memory (a write is what a later read returns); with a peer (IGattCharacteristicPeer)
// writes go to the peer and the peer's values arrive as notifications.
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    /// <summary>
    /// The far end of a characteristic: the simulated headset behind it.
    /// </summary>
    internal interface IGattCharacteristicPeer : IDisposable
    {
        /// <summary>
        /// Takes a value the client wrote.
        /// </summary>
        Task<GattCommunicationStatus> WriteAsync(byte[] value, CancellationToken cancellationToken);

        /// <summary>
        /// Starts sending the headset's values to the callback; Unreachable when the headset
        /// cannot be reached.
        /// </summary>
        GattCommunicationStatus Subscribe(Action<byte[]> onValue);
    }

    public sealed class GattCharacteristic
    {
        private readonly object sync = new object();
        private readonly IGattCharacteristicPeer peer;
        private byte[] value;
        private GattClientCharacteristicConfigurationDescriptorValue configuration;
        private bool peerSubscribed;

        internal GattCharacteristic(Guid uuid, GattCharacteristicProperties properties, byte[] value, IGattCharacteristicPeer peer = null)
        {
            Uuid = uuid;
            CharacteristicProperties = properties;
            this.value = value ?? Array.Empty<byte>();
            this.peer = peer;
        }

        public Guid Uuid { get; }

        public GattCharacteristicProperties CharacteristicProperties { get; }

        /// <summary>
        /// Raised for notified or indicated values once the configuration descriptor asks for them.
        /// </summary>
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public IAsyncOperation<GattReadResult> ReadValueAsync() => ReadValueAsync(BluetoothCacheMode.Cached);

        public IAsyncOperation<GattReadResult> ReadValueAsync(BluetoothCacheMode cacheMode) =>
            AsyncOperation<GattReadResult>.Run(() =>
            {
                if (!CharacteristicProperties.HasFlag(GattCharacteristicProperties.Read))
                {
                    return new GattReadResult(GattCommunicationStatus.ProtocolError, null);
                }

                lock (sync)
                {
                    return new GattReadResult(GattCommunicationStatus.Success, ByteBuffer.Copy(value));
                }
            });

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value, GattWriteOption writeOption)
        {
            var data = ByteBuffer.From(value).Data;
            var bytes = new byte[value.Length];
            Array.Copy(data, bytes, bytes.Length);
            var allowed = writeOption == GattWriteOption.WriteWithoutResponse
                ? GattCharacteristicProperties.WriteWithoutResponse
                : GattCharacteristicProperties.Write;
            return AsyncOperation<GattCommunicationStatus>.Run(async cancellationToken =>
            {
                if (!CharacteristicProperties.HasFlag(allowed))
                {
                    return GattCommunicationStatus.ProtocolError;
                }

                if (peer != null)
                {
                    return await peer.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
                }

                lock (sync)
                {
                    this.value = bytes;
                }

                return GattCommunicationStatus.Success;
            });
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(
            GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue) =>
            AsyncOperation<GattCommunicationStatus>.Run(() =>
            {
                var needed = clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Notify
                    ? GattCharacteristicProperties.Notify
                    : clientCharacteristicConfigurationDescriptorValue == GattClientCharacteristicConfigurationDescriptorValue.Indicate
                        ? GattCharacteristicProperties.Indicate
                        : GattCharacteristicProperties.None;
                if (!CharacteristicProperties.HasFlag(needed))
                {
                    return GattCommunicationStatus.ProtocolError;
                }

                bool subscribePeer;
                lock (sync)
                {
                    configuration = clientCharacteristicConfigurationDescriptorValue;
                    subscribePeer = peer != null && needed != GattCharacteristicProperties.None && !peerSubscribed;
                    peerSubscribed |= subscribePeer;
                }

                if (subscribePeer)
                {
                    var status = peer.Subscribe(Notify);
                    if (status != GattCommunicationStatus.Success)
                    {
                        lock (sync)
                        {
                            configuration = GattClientCharacteristicConfigurationDescriptorValue.None;
                            peerSubscribed = false;
                        }
                    }

                    return status;
                }

                return GattCommunicationStatus.Success;
            });

        /// <summary>
        /// The headset sends a value: it becomes the current value and, when subscribed, a
        /// ValueChanged event.
        /// </summary>
        internal void Notify(byte[] newValue)
        {
            bool subscribed;
            lock (sync)
            {
                value = newValue;
                subscribed = configuration != GattClientCharacteristicConfigurationDescriptorValue.None;
            }

            if (subscribed)
            {
                ValueChanged?.Invoke(this, new GattValueChangedEventArgs(ByteBuffer.Copy(newValue), DateTimeOffset.Now));
            }
        }

        /// <summary>
        /// The service was closed: no more values.
        /// </summary>
        internal void Close()
        {
            lock (sync)
            {
                configuration = GattClientCharacteristicConfigurationDescriptorValue.None;
            }

            peer?.Dispose();
        }
    }
}
