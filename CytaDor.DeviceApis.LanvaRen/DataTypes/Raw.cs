namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// Packet data holding bytes as they are.
    /// </summary>
    public class Raw : PacketData
    {
        private readonly byte[] bytes;

        public Raw(byte[] bytes)
        {
            this.bytes = bytes;
        }

        protected override byte[] Serialize() => bytes;
    }
}
