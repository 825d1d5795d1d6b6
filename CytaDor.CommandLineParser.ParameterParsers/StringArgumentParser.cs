/*
 * Returns the token after the matched switch as it is, marking it as used. It throws when the
 * switch is the last argument.
 */
namespace CytaDor.CommandLineParser.ParameterParsers
{
    internal class StringArgumentParser : ArgumentParser
    {
        public object ParseParameter(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args)
        {
            if (match.Index == args.Count - 1)
            {
                throw new MissingArgumentException(match.UsedSwitch, parameter.Attribute);
            }

            return args.Use(match.Index + 1);
        }
    }
}
