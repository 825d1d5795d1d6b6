/*
 * Lets a command run without parameters by ignoring the untyped argument.
 */
namespace CytaDor.CommandLineParser.Commands
{
    public abstract class ParameterlessCommand<TExit> : Command<TExit>
    {
        public abstract TExit Invoke();

        internal override TExit Invoke(object parameters)
        {
            return Invoke();
        }
    }
}
