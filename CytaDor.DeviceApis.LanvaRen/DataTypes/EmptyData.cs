namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// Stands for data of a known length whose bytes have not been read yet (a packet header gives
    /// the length only). The bytes are zero.
    /// </summary>
    public class EmptyData : PacketData
    {
        private readonly byte length;

        public EmptyData(byte length)
        {
            this.length = length;
        }

        public override byte Length => length;

        protected override byte[] Serialize() => new byte[length];
    }
}
