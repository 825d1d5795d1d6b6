/*
 * Works like the ASCII string type but with UTF8, so characters outside ASCII keep their value in
 * packet data.
 */
using System.Text;

namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// A string in packet data, UTF8 encoded.
    /// </summary>
    public class Utf8String : StringData
    {
        /// <summary>
        /// With no properties, no null byte is appended when the string is written.
        /// </summary>
        public Utf8String(string value)
            : this(value, StringProperties.None)
        {
        }

        public Utf8String(string value, StringProperties properties)
            : base(value, properties, Encoding.UTF8)
        {
        }

        public static Utf8String From(PacketData data) => From(data, StringProperties.None);

        public static Utf8String From(PacketData data, StringProperties properties) =>
            new Utf8String(Decode(data, properties, Encoding.UTF8), properties);
    }
}
