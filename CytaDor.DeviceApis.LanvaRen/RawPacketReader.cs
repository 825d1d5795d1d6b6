namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// The raw packet reader.
	/// </summary>
	public class RawPacketReader : IPacketReader
	{
		/// <inheritdoc/>
		public GnpPacket Read(byte[] bytes)
		{
			// Hands the whole buffer to GnpPacket.Read with no other processing.
			return GnpPacket.Read(bytes);
		}
	}
}
