/*
 * Wraps a device instance path with its enumerator and turns raw path text into the matching kind
 * of id. Parse reads the text up to the first backslash, uppercases it, and hands USB and HID
 * paths to their own parsers. Any other prefix gets a new enumerator. Identity rests on the path
 * text alone, compared case-insensitively, and the enumerator is only carried along.
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// 
    /// A device instance path, made up of an enumerator followed by '\' delimited data.
    /// 
    /// Examples:
    /// USB\VID_271E&PID_1205&REV_0100\MGOADH
    /// USB\VID_271E&PID_1305&MI_00\6&E1F6E3F&0&0000
    /// 
    /// </summary>
    public class DeviceInstanceId
        : IEquatable<DeviceInstanceId>
    {

        /// <summary>
        /// Sentinel with a null Value, which ToString shows as "None".
        /// </summary>
        public static readonly DeviceInstanceId None = new DeviceInstanceId(DeviceEnumerator.Unknown, null);


        public DeviceInstanceId(DeviceEnumerator enumerator, string value)
        {
            Enumerator = enumerator;
            Value = value;
        }

        /// <summary>
        /// Parse a device instance path to DeviceInstanceId
        /// </summary>
        /// <param name="value">
        /// A device instance path (example: USB\VID_271E&PID_1205&REV_0100\MGOADH )
        /// </param>
        /// <returns></returns>
        public static DeviceInstanceId Parse(string value)
        {
            if (value is null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(nameof(value));
            }

            if (value.IndexOf('\\') == -1)
            {
                // didn't look like an instance path
                return new DeviceInstanceId(DeviceEnumerator.Unknown, value);
            }

            // The prefix is uppercased only to choose a case. The Value passed on keeps the
            // caller's casing, so "root\x\0" gets enumerator ROOT but Value "root\x\0".
            var enumerator = value.Substring(0, value.IndexOf('\\')).ToUpper();

            switch (enumerator)
            {
                case "USB":
                    return UsbDeviceInstanceId.Parse(value);
                case "HID":
                    return HidDeviceInstanceId.ParseId(value);
                default:
                    return new DeviceInstanceId(new DeviceEnumerator(enumerator), value);
            }
        }

        /// <summary>
        /// Both properties are virtual, so a derived id can report values other than those given to
        /// the constructor.
        /// </summary>
        public virtual DeviceEnumerator Enumerator { get; }

        public virtual string Value { get; }


        /// <summary>
        /// True when the path carries an interface marker in any letter case, as in the second
        /// example above, where "&amp;MI_00" follows the product id.
        /// </summary>
        public bool IsInterfaceId => Value.IndexOf("&MI_", StringComparison.InvariantCultureIgnoreCase) > -1;

        public static bool operator ==(DeviceInstanceId a, DeviceInstanceId b)
        {
            return (a is null && b is null) || (!(a is null) && a.Equals(b));
        }
        public static bool operator !=(DeviceInstanceId a, DeviceInstanceId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInstanceId);
        }

        /// <summary>
        /// The Enumerator is ignored, so two ids with the same text but different enumerators are
        /// equal. Two null Values also count as equal.
        /// </summary>
        public bool Equals(DeviceInstanceId other)
        {
            return !(other is null) && String.Equals(Value, other.Value, StringComparison.InvariantCultureIgnoreCase);
        }
        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Value);
        }
        public override string ToString()
        {
            return Value ?? "None";
        }
    }
}
