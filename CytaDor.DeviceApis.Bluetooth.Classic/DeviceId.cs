/*
 * Wraps a device identifier string with equality that ignores case using invariant-culture rules.
 * Two ids that differ only in letter case compare equal and share a hash code, in dictionaries
 * too.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    public sealed class DeviceId : IDeviceId, IEquatable<IDeviceId>, IEquatable<DeviceId>
    {
        public DeviceId(string deviceId)
        {
            Value = deviceId;
        }

        public string Value { get; }

        /// <summary>
        /// Two nulls are equal, a null on only one side is not, and a non-null left side defers to
        /// Equals.
        /// </summary>
        public static bool operator ==(DeviceId a, DeviceId b)
        {
            if (a is object)
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(DeviceId a, DeviceId b)
            => !(a == b);

        public override bool Equals(object obj)
            => Equals(obj as DeviceId);

        public bool Equals(IDeviceId other)
            => Equals(other as DeviceId);

        public bool Equals(DeviceId other)
            => other != null && string.Equals(Value, other.Value, StringComparison.InvariantCultureIgnoreCase);

        public override int GetHashCode()
            => StringComparer.InvariantCultureIgnoreCase.GetHashCode(Value);

        public override string ToString() => Value;
    }
}
