/*
 * Lets command settings expose their parsed logging options through one shared property.
 */
namespace CydaZo.Commands
{
    public interface ILogConfiguration
    {
        Configuration.LogSettings LogSettings { get; }
    }
}
