/*
 * Carries a new GATT characteristic value; the array is stored as passed, not copied.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public class GattCharacteristicValueChangedEventArgs : EventArgs
    {
        public GattCharacteristicValueChangedEventArgs(byte[] value)
        {
            this.Value = value;
        }

        public byte[] Value { get; }
    }
}
