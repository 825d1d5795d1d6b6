namespace CytaDor.DeviceApis.LanvaRen
{
    public abstract partial class PacketData
    {
        /// <summary>
        /// Copies the data bytes into <paramref name="array"/> starting at <paramref name="index"/>.
        /// </summary>
        public void CopyTo(byte[] array, int index) => GetBytes().CopyTo(array, index);
    }
}
