using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// The path of a device interface, as SetupDiGetDeviceInterfaceDetail returns it, e.g.
    /// \\?\hid#vid_0b0e&amp;pid_245e&amp;mi_03#7&amp;1a2b3c4d&amp;0&amp;0000#{4d1e55b2-f16f-11cf-88cb-001111000030}.
    /// Paths compare without regard to letter case.
    /// </summary>
    public class DevicePath
        : IEquatable<DevicePath>
    {
        private const int ERROR_FILE_NOT_FOUND = 2;

        public DevicePath(string value)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public string Value { get; }

        /// <summary>
        /// Opens the interface without read or write access, which is enough to query it (for
        /// example its HID capabilities) even while another process holds it open.
        /// </summary>
        public DeviceInterfaceHandle CreateHandle()
        {
            var handle = DeviceInterfaceHandle.Open(Value);
            if (handle == null)
            {
                var error = Marshal.GetLastWin32Error();
                if (error == ERROR_FILE_NOT_FOUND)
                {
                    throw new DeviceDisconnectedException($"The device interface {Value} is not present.");
                }

                throw new Win32Exception(error);
            }

            return handle;
        }

        public static bool operator ==(DevicePath a, DevicePath b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(DevicePath a, DevicePath b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DevicePath);
        }

        public bool Equals(DevicePath other)
        {
            return !(other is null) && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
