using CytaDor.DeviceApis.LanvaRen.DataTypes;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// The raw LanvaRen packet data reader.
	/// </summary>
	public class RawPacketDataReader : IPacketDataReader
	{
		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static RawPacketDataReader Instance { get; } = new RawPacketDataReader();

		/// <inheritdoc/>
		public PacketData Read(Subcommand subcommand, PacketType attribute, byte[] input)
		{
			// Ignores the subcommand and type and wraps the bytes unchanged.
			return new Raw(input);
		}
	}
}
