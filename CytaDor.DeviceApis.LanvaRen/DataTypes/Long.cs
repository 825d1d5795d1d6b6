namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// A 32-bit value, sent low byte first.
    /// </summary>
    public class Long : PacketData
    {
        public Long(int value)
        {
            Value = value;
        }

        public int Value { get; }

        /// <summary>
        /// Reads the first four bytes, low byte first; missing high bytes count as zero.
        /// </summary>
        public static Long From(PacketData data)
        {
            var value = 0;
            for (var i = 0; i < 4 && i < data.Count; i++)
            {
                value |= data[i] << (8 * i);
            }
            return new Long(value);
        }

        protected override byte[] Serialize() =>
            new[] { (byte)Value, (byte)(Value >> 8), (byte)(Value >> 16), (byte)(Value >> 24) };

        public override string ToString() => Value.ToString();
    }
}
