/*
 * Contract for turning a matched argument into a property value.
 */
namespace CytaDor.CommandLineParser.ParameterParsers
{
    internal interface ArgumentParser
    {
        object ParseParameter(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args);
    }
}
