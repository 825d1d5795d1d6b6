/*
 * Identifies a Bluetooth LE device by a string, with equality and hashing both ignoring case under
 * the invariant culture, so "Dev1" and "DEV1" act as the same key in a dictionary or set.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public sealed class BluetoothLeDeviceId : IDeviceId, IEquatable<IDeviceId>, IEquatable<BluetoothLeDeviceId>
    {
        public BluetoothLeDeviceId(string deviceId)
        {
            this.Value = deviceId;
        }

        public string Value { get; }

        /// <summary>
        /// Two nulls compare equal, and null against a non-null ID compares unequal, without
        /// calling Equals on a null reference.
        /// </summary>
        public static bool operator ==(BluetoothLeDeviceId a, BluetoothLeDeviceId b)
        {
            if (!(a is null))
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(BluetoothLeDeviceId a, BluetoothLeDeviceId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Any object that is not a BluetoothLeDeviceId becomes null through the cast and so
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as BluetoothLeDeviceId);
        }

        public bool Equals(IDeviceId other)
        {
            return this.Equals(other as BluetoothLeDeviceId);
        }

        public bool Equals(BluetoothLeDeviceId other)
        {
            return !(other is null) &&
                string.Equals(this.Value, other.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
