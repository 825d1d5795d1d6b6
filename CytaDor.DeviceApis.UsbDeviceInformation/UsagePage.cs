using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A HID usage page, such as the vendor-defined page 0xFF00 that carries the GN protocol.
    /// Two instances with the same id are equal.
    /// </summary>
    public class UsagePage
        : IEquatable<UsagePage>
    {
        public static readonly UsagePage GnProtocol = new UsagePage(0xFF00, nameof(GnProtocol));

        private UsagePage(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        /// <summary>
        /// Returns the named page for a known id, otherwise a page named after its hex id.
        /// </summary>
        public static UsagePage Get(int id)
        {
            return id == GnProtocol.Id
                ? GnProtocol
                : new UsagePage(id, $"0x{id:X4}");
        }

        public static bool operator ==(UsagePage a, UsagePage b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(UsagePage a, UsagePage b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as UsagePage);
        }

        public bool Equals(UsagePage other)
        {
            return !(other is null) && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
