namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// A 16-bit value, sent low byte first.
    /// </summary>
    public class Short : PacketData
    {
        public Short(short value)
        {
            Value = value;
        }

        public short Value { get; }

        protected override byte[] Serialize() => new[] { (byte)Value, (byte)(Value >> 8) };
    }
}
