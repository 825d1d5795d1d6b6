namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Marks a command that takes a parameter type, so the command line can register it by type.
    /// </summary>
    public interface IParameterizedCommand
    {
    }
}
