/*
 * Wraps a string that is read from and written to packet data as ASCII, handing ASCII to the base
 * class for both directions.
 */
using System.Text;

namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// A string in packet data, ASCII encoded.
    /// </summary>
    public class AsciiString : StringData
    {
        public AsciiString(string value, StringProperties properties)
            : base(value, properties, Encoding.ASCII)
        {
        }

        public static AsciiString From(PacketData data) => From(data, StringProperties.None);

        /// <summary>
        /// The properties used to decode are kept, so a string read as null terminated writes its
        /// terminator back.
        /// </summary>
        public static AsciiString From(PacketData data, StringProperties properties) =>
            new AsciiString(Decode(data, properties, Encoding.ASCII), properties);
    }
}
