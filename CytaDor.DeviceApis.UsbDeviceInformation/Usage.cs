using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A HID usage: a usage id on a usage page. Two instances with the same page and id are equal.
    /// </summary>
    public class Usage
        : IEquatable<Usage>
    {
        public static class GnProtocol
        {
            /// <summary>
            /// The value array that carries GN protocol packets in both directions.
            /// </summary>
            public static readonly Usage GnData = Get(UsagePage.GnProtocol.Id, 0x01);
        }

        private Usage(UsagePage usagePage, int id)
        {
            UsagePage = usagePage;
            Id = id;
        }

        public UsagePage UsagePage { get; }

        public int Id { get; }

        public static Usage Get(int usagePage, int id)
        {
            return new Usage(UsagePage.Get(usagePage), id);
        }

        public static bool operator ==(Usage a, Usage b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(Usage a, Usage b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Usage);
        }

        public bool Equals(Usage other)
        {
            return !(other is null) && other.UsagePage == UsagePage && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return (UsagePage.Id << 16) ^ Id;
        }

        public override string ToString()
        {
            return $"{UsagePage}:0x{Id:X4}";
        }
    }
}
