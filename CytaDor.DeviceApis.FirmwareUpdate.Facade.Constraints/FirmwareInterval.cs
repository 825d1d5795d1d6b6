/*
 * Represents a closed range of firmware versions, with value equality on both ends.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public sealed class FirmwareInterval: IEquatable<FirmwareInterval>
    {
        public FirmwareInterval(FirmwareVersion minVersion, FirmwareVersion maxVersion)
        {
            MinVersion = minVersion;
            MaxVersion = maxVersion;
        }

        public FirmwareVersion MinVersion { get; }
        public FirmwareVersion MaxVersion { get; }

        public bool Equals(FirmwareInterval other)
        {
            // Equality relies on the FirmwareVersion == operator for both bounds, and a null
            // argument is never equal.
            return other != null && other.MinVersion == MinVersion && other.MaxVersion == MaxVersion;
        }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as FirmwareInterval);
        }

        public override int GetHashCode()
        {
            // Overflow in the 17/23 multiply-add wraps instead of throwing.
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + MinVersion.GetHashCode();
                hash = hash * 23 + MaxVersion.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Both bounds are inclusive, so a version equal to MinVersion or MaxVersion counts as
        /// inside. Only the &lt; and &gt; operators are used.
        /// </summary>
        public bool Includes(FirmwareVersion fwVersion)
        {
            return !(fwVersion < MinVersion) && !(fwVersion > MaxVersion);
        }

        public override string ToString()
        {
            return $"[{MinVersion}; {MaxVersion}]";
        }
    }
}
