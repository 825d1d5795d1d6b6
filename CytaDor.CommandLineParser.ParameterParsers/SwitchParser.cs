/*
 * Turns a switch into true when it was matched and false for NoMatch. It reads no following token,
 * and a non-bool property throws.
 */
namespace CytaDor.CommandLineParser.ParameterParsers
{
    internal class SwitchParser : ArgumentParser
    {
        public object ParseParameter(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args)
        {
            if (parameter.PropertyType != typeof(bool))
            {
                throw new InvalidParameterTypeException(parameter.PropertyType, parameter);
            }

            return match != ArgumentMatch.NoMatch;
        }
    }
}
