/*
 * Subcommand creatable only inside this assembly, passing -1, an empty string and all four packet
 * types to its base.
 */
#nullable enable

using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.LanvaRen
{

	public class EmptySubcommand : Subcommand
	{
		internal EmptySubcommand(Command command)
			: base(command, -1, "", PacketType.Read, PacketType.Write, PacketType.Reply, PacketType.Event)
		{ }
	}
}
