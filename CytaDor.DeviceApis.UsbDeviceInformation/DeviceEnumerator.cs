/*
 * Represents the enumerator prefix of a device instance path as a string key, with three shared
 * instances for common prefixes. Equality, hashing and both operators compare the key
 * case-insensitively under the invariant culture, so a new instance keyed "usb" equals Usb.
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    public class DeviceEnumerator
        : IEquatable<DeviceEnumerator>
    {
        public static readonly DeviceEnumerator Unknown = new DeviceEnumerator("UNKNOWN");
        public static readonly DeviceEnumerator Usb = new DeviceEnumerator("USB");
        public static readonly DeviceEnumerator Hid = new DeviceEnumerator("HID");

        public DeviceEnumerator(string key)
        {
            Key = key;
        }
        public string Key { get; }
        /// <summary>
        /// When a is null the result is true only if b is also null; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(DeviceEnumerator a, DeviceEnumerator b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(DeviceEnumerator a, DeviceEnumerator b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceEnumerator);
        }

        public bool Equals(DeviceEnumerator other)
        {
            return !(other is null) && String.Equals(Key, other.Key, StringComparison.InvariantCultureIgnoreCase);
        }
        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals, so keys that compare equal also
            // hash alike.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Key);
        }

        public override string ToString()
        {
            return Key;
        }

    }
}
