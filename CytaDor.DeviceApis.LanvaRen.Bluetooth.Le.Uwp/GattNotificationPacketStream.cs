/*
 * Copies each value-change notification from one GATT characteristic into a new byte array and
 * passes it to the PacketStream base through OnDataReceived. The IPacketDataReader given to the
 * constructor goes to the base class unchanged. Data reaches the base only between construction
 * and Dispose.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Storage.Streams;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp
{
    internal class GattNotificationPacketStream : PacketStream, IDisposable
    {
        private readonly GattCharacteristic gnpCharacteristic;

        public GattNotificationPacketStream(GattCharacteristic gnpCharacteristic, IPacketDataReader dataReader) : base(dataReader)
        {
            this.gnpCharacteristic = gnpCharacteristic;
            // Subscribed until Dispose removes the handler.
            gnpCharacteristic.ValueChanged += GnpCharacteristic_ValueChanged;
        }

        public void Dispose()
        {
            gnpCharacteristic.ValueChanged -= GnpCharacteristic_ValueChanged;
        }

        private void GnpCharacteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            // The WinRT reader is disposed after each notification, while the copied array is
            // handed on and outlives it.
            using (var reader = DataReader.FromBuffer(args.CharacteristicValue))
            {
                // Length is a uint, so the array is sized to the whole notified value and
                // ReadBytes fills it exactly.
                var data = new byte[(int)args.CharacteristicValue.Length];
                reader.ReadBytes(data);
                base.OnDataReceived(data);
            }
        }
    }
}
