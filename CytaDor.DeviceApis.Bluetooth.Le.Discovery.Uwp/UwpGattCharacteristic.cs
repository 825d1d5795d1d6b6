/*
 * Wraps one Windows GATT characteristic behind IGattCharacteristic for reading, writing and
 * subscribing. Each Windows operation is awaited through AsTask with the caller's token, and any
 * status other than Success becomes a GattCommunicationException naming the id. Values the device
 * pushes arrive on the Windows ValueChanged event, are copied into byte arrays and raised again as
 * this class's ValueChanged, but only after SubscribeAsync has attached the handler.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    /// <summary>
    /// A characteristic of a <see cref="UwpGattService"/>.
    /// </summary>
    internal sealed class UwpGattCharacteristic : IGattCharacteristic
    {
        private readonly ILogger logger;
        private readonly GattCharacteristic characteristic;
        /// <summary>
        /// 0 until the first SubscribeAsync, then 1; Interlocked.Exchange lets exactly one caller
        /// see 0, so the Windows handler is attached once even when calls overlap.
        /// </summary>
        private int subscribed;

        public UwpGattCharacteristic(ILogger logger, GattCharacteristicId id, GattCharacteristic characteristic)
        {
            this.logger = logger;
            this.characteristic = characteristic;
            Id = id;
        }

        public GattCharacteristicId Id { get; }

        public event EventHandler<GattCharacteristicValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Asks the device for notifications, or indications where it has no notifications; the
        /// values then arrive through ValueChanged.
        /// </summary>
        public async Task SubscribeAsync(CancellationToken cancellationToken)
        {
            var properties = characteristic.CharacteristicProperties;
            GattClientCharacteristicConfigurationDescriptorValue configuration;
            // Notify is checked first, so a characteristic offering both, Notify|Indicate, is
            // subscribed with Notify.
            if (properties.HasFlag(GattCharacteristicProperties.Notify))
            {
                configuration = GattClientCharacteristicConfigurationDescriptorValue.Notify;
            }
            else if (properties.HasFlag(GattCharacteristicProperties.Indicate))
            {
                configuration = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
            }
            else
            {
                // Thrown before the handler is attached or the descriptor written.
                throw new GattCommunicationException($"The characteristic {Id} sends neither notifications nor indications.");
            }

            // The handler is attached before the device is told to send, so no value is lost; it
            // is attached once however often this runs.
            if (Interlocked.Exchange(ref subscribed, 1) == 0)
            {
                characteristic.ValueChanged += Characteristic_ValueChanged;
            }

            // Writing the client configuration descriptor is what asks the device to send; if it
            // fails, the handler stays attached and subscribed stays 1.
            var status = await characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(configuration)
                .AsTask(cancellationToken);
            if (status != GattCommunicationStatus.Success)
            {
                throw new GattCommunicationException($"Could not subscribe to {Id}: {status}");
            }
        }

        /// <summary>
        /// Writes without waiting for a response where the characteristic allows it.
        /// </summary>
        public async Task WriteAsync(byte[] data, CancellationToken cancellationToken)
        {
            // A characteristic that allows WriteWithoutResponse is written without waiting;
            // otherwise the write waits for the device's response.
            var option = characteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.WriteWithoutResponse)
                ? GattWriteOption.WriteWithoutResponse
                : GattWriteOption.WriteWithResponse;
            var status = await characteristic.WriteValueAsync(data.AsBuffer(), option).AsTask(cancellationToken);
            if (status != GattCommunicationStatus.Success)
            {
                throw new GattCommunicationException($"Could not write to {Id}: {status}");
            }
        }

        public async Task<byte[]> ReadAsync(CancellationToken cancellationToken)
        {
            // Uncached, so the value is read from the device, not from the Windows cache.
            var result = await characteristic.ReadValueAsync(BluetoothCacheMode.Uncached).AsTask(cancellationToken);
            if (result.Status != GattCommunicationStatus.Success)
            {
                throw new GattCommunicationException($"Could not read {Id}: {result.Status}");
            }

            return result.Value.ToArray();
        }

        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // Each notification gets its own array; exceptions from subscribers are logged here
            // instead of escaping into the Windows callback.
            try
            {
                ValueChanged?.Invoke(this, new GattCharacteristicValueChangedEventArgs(args.CharacteristicValue.ToArray()));
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "A handler of the value of {CharacteristicId} failed.", Id);
            }
        }
    }
}
