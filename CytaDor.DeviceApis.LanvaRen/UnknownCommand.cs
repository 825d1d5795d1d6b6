namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// A command id that no Command field names. Its subcommands are all unknown.
    /// </summary>
    public class UnknownCommand : Command
    {
        public UnknownCommand(byte id)
            : base(id, "Unknown", "Unknown command", typeof(UnknownSubcommand))
        {
        }
    }
}
