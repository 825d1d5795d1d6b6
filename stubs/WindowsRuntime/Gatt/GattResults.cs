// Stand-in for GattDeviceServicesResult, GattCharacteristicsResult, GattReadResult and
// GattValueChangedEventArgs of Windows.Devices.Bluetooth.GenericAttributeProfile (Windows Runtime).
using System;
using System.Collections.Generic;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattDeviceService> Services { get; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; }
    }

    /// <summary>
    /// Windows' read result also has a ProtocolError property with the code behind a ProtocolError
    /// status; this one has only Status and Value.
    /// </summary>
    public sealed class GattReadResult
    {
        internal GattReadResult(GattCommunicationStatus status, IBuffer value)
        {
            Status = status;
            Value = value;
        }

        public GattCommunicationStatus Status { get; }

        public IBuffer Value { get; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer characteristicValue, DateTimeOffset timestamp)
        {
            CharacteristicValue = characteristicValue;
            Timestamp = timestamp;
        }

        public IBuffer CharacteristicValue { get; }

        public DateTimeOffset Timestamp { get; }
    }
}
