/*
 * Turns command-line arguments into a parameter object by walking the type's properties in order.
 * Nested groups recurse with the same arguments. Other parameters are matched, parsed by a parser
 * the factory chooses, and stored through a ParameterSetBuilder, with required sets checked at
 * each level. Once the whole tree is built, any token still unmatched fails the parse.
 */
using System;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser.ArgumentParsers;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    public class ParameterParser
    {
        private static readonly ArgumentParserFactory parserFactory = new ArgumentParserFactory();
        public T ParseParameters<T>(CommandLineArguments args) where T : class, new()
        {
            return (T) ParseAndValidateParameters(typeof(T), args);
        }

        public object ParseAndValidateParameters(Type parameterType, CommandLineArguments args)
        {
            var parameters = ParseParameters(parameterType, args);
            // Runs only at the top level, after every nested group has been parsed, so it sees
            // args as every nested group left them.
            if (args.UnmatchedTokens.Any())
            {
                throw new UnknownArgumentException(args.UnmatchedTokens);
            }
            return parameters;
        }

        private object ParseParameters(Type parameterType, CommandLineArguments args)
        {
            var toProcess = ParameterInfo.From(parameterType);
            RequiredSetTracker requiredSetTracker =
                RequiredSetTracker.From(toProcess);
            ParameterSetBuilder parameterSetBuilder = ParameterSetBuilder.Create(parameterType);

            foreach (var parameter in toProcess)
            {
                if (parameter.IsParameterGroup)
                {
                    // The group gets its own object, tracker and builder, and its required sets
                    // are validated inside that call.
                    var result = ParseParameters(parameter.PropertyType, args);
                    parameterSetBuilder.SetValue(parameter, result);
                }
                else
                {
                    var matches = args.Matches(parameter.Attribute);
                    if (!matches.Any())
                    {
                        if (parameter.IsRequired)
                        {
                            throw new MissingRequiredParameterException(parameter.Attribute, parameter.Name);
                        }

                        // An absent optional parameter keeps whatever value the new instance
                        // started with.
                        continue;
                    }

                    requiredSetTracker.Confirm(parameter);
                    if (!parameter.IsArray)
                    {
                        // A single-valued parameter uses only the first match.
                        var result = ParseParameters(parameter, matches.First(), args);
                        parameterSetBuilder.SetValue(parameter, result);
                    }
                    else
                    {
                        foreach (var match in matches)
                        {
                            var result = ParseParameters(parameter, match, args);
                            // Each occurrence adds one element, e.g. two matches for string[]
                            // Files yield a two-element array at Build.
                            parameterSetBuilder.SetValue(parameter, result);
                        }
                    }
                }
            }

            requiredSetTracker.Validate();

            return parameterSetBuilder.Build();
        }

        private object ParseParameters(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args)
        {
            var parser = parserFactory.GetParser(parameter);
            return parser.ParseParameter(parameter, match, args);
        }
    }
}
