using System.Linq;
using System.Text;

namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// A string in packet data, in the encoding of the subclass.
    /// </summary>
    public abstract class StringData : PacketData
    {
        private readonly Encoding encoding;

        protected StringData(string value, StringProperties properties, Encoding encoding)
        {
            Value = value;
            Properties = properties;
            this.encoding = encoding;
        }

        public string Value { get; }

        public StringProperties Properties { get; }

        protected override byte[] Serialize()
        {
            var bytes = encoding.GetBytes(Value);
            return Properties.HasFlag(StringProperties.NullTerminated) ? Bytes.Concat(bytes, new byte[1]) : bytes;
        }

        /// <summary>
        /// Decodes all the bytes, or those before the first null byte when the string is null
        /// terminated.
        /// </summary>
        protected static string Decode(PacketData data, StringProperties properties, Encoding encoding)
        {
            var bytes = data.GetBytes();
            if (properties.HasFlag(StringProperties.NullTerminated))
            {
                bytes = bytes.TakeWhile(b => b != 0).ToArray();
            }
            return encoding.GetString(bytes);
        }
    }
}
