/*
 * Prints usage text for the registered commands, or describes given exit codes, then returns
 * whatever exit value the supplied provider gives. Invoke chooses one of three paths: do nothing
 * when the help switch is absent, describe only the requested exit codes, or build the full page.
 * The full page is built in one IndentedStringBuilder in a fixed order (header, optional command
 * index, command details, examples, exit codes, footer) and written to the console once. Nested
 * WithIndent scopes set how deep each line is indented. Exit-code text comes from the TExit enum,
 * using each member's Description attribute or its name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser.Help;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.CommandLineParser.Utilities;

namespace CytaDor.CommandLineParser.Commands
{
    [CommandInfo("Help", Description = "Print this message and exit.")]
    internal class HelpCommand<TExit> : Command<TExit, HelpParameters>
    {
        private readonly HelpInfo helpInfo;
        private readonly Func<TExit> exitCodeProvider;

        private readonly List<CommandInfo<TExit>> commands;

        /// <summary>
        /// The command list is copied and this help command is added to it, so help always shows up
        /// in its own listings.
        /// </summary>
        public HelpCommand(HelpInfo helpInfo, IEnumerable<CommandInfo<TExit>> commands, Func<TExit> exitCodeProvider)
        {
            this.helpInfo = helpInfo;
            this.exitCodeProvider = exitCodeProvider;
            this.commands = commands.ToList();
            this.commands.Add(CommandInfo<TExit>.From(this));
        }

        public override TExit Invoke(HelpParameters p)
        {
            // Without the help switch nothing is printed; the provider still decides the exit
            // value.
            if (!p.ShowHelp)
            {
                return exitCodeProvider();
            }

            // A request for exit-code descriptions replaces the whole help page, not just part of
            // it.
            if (p.ExitCodes.Any())
            {
                DescribeExitCodes(p.ExitCodes);
                return exitCodeProvider();
            }

            var builder = new IndentedStringBuilder();
            builder.AppendLine(helpInfo.Header);

            // The list always holds this help command, so more than one entry means at least one
            // other command exists.
            if (commands.Count > 1 && helpInfo.PrintCommandIndex)
            {
                PrintCommandIndex(builder);
            }

            builder.AppendLine("");
            PrintCommandDetails(builder);

            PrintExamples(builder);

            PrintExitCodes(builder);
            PrintFooter(builder);

            Console.WriteLine(builder);
            return exitCodeProvider();
        }

        private void PrintCommandIndex(IndentedStringBuilder builder)
        {
            builder.AppendLine("Available Commands:");
            foreach (var command in commands)
            {
                PrintCommandHeader(builder, command);
            }
        }

        private void PrintCommandDetails(IndentedStringBuilder builder)
        {
            builder.AppendLine("Command Details:");
            using (builder.WithIndent())
            {
                foreach (var command in commands)
                {
                    builder.AppendLine(command.Name);
                    using (builder.WithIndent())
                    {
                        if (command.Description != string.Empty)
                        {
                            builder.AppendLine(command.Description);
                        }
                        PrintParameterList(builder, command);
                    }
                }
            }
        }

        /// <summary>
        /// Each command is passed here as its sequence of parameters. The method writes one line
        /// per visible parameter: the switches, then the description at column 25.
        /// </summary>
        private void PrintParameterList(IndentedStringBuilder builder, IEnumerable<IParameterInfo> parameters)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.Hidden)
                {
                    continue;
                }

                // A parameter with no switches and a reference type is treated as a group of
                // parameters. Its description is printed as a heading, and the parameters read
                // from its type are listed by calling this method again.
                if (!parameter.Switches.Any() && !parameter.Type.IsValueType)
                {
                    builder.AppendLine("");
                    if (!string.IsNullOrEmpty(parameter.Description))
                    {
                        builder.AppendLine(parameter.Description + ":");
                    }
                    PrintParameterList(builder, ParameterInfo.From(parameter.Type));
                    continue;
                }
                
                var switches = GetSwitchList(parameter.Switches);
                // Parameters that take a value show the value type after the switches, for example
                // "-n, -name <String>", plus the number style name when one is set.
                if (!parameter.IsSwitch)
                {
                    string typeName = parameter.Type.Name;
                    NumberStyleAttribute numberStyle = parameter.GetAttribute<NumberStyleAttribute>();
                    if (numberStyle != null)
                    {
                        typeName += " (" + numberStyle.Name + ")";
                    }
                    switches += " <" + typeName + ">";
                }

                var description = parameter.Description;
                // Obsolete is checked first, so a parameter that is both obsolete and required is
                // shown only as obsolete.
                if (parameter.IsObsolete)
                {
                    description = "Obsolete. " + description;
                }
                else if (parameter.IsRequired)
                {
                    description = "Required. " + description;
                }

                if(parameter.Type.IsEnum)
                {
                    string[] validValues = parameter.Type.GetEnumValues().OfType<object>().Select(v => v.ToString()).ToArray();
                    // Enums with ten or more members are not listed, which keeps the line short;
                    // smaller enums get a period added if needed, then the member names.
                    if (validValues.Length < 10)
                    {
                        if (!description.EndsWith("."))
                        {
                            description = description + ".";
                        }
                        description = description + " Valid values are: " + string.Join(", ", validValues);
                    }
                }
                
                
                builder.AppendColumn(switches, 25).AppendLine(description);
            }
        }

        /// <summary>
        /// Examples are numbered from 1. Each one shows its description, if any, and then a "&gt; "
        /// line with the executable name in front of the example text.
        /// </summary>
        private void PrintExamples(IndentedStringBuilder builder)
        {
            if (!helpInfo.Examples.Any())
            {
                return;
            }
            builder.AppendLine("");
            builder.AppendLine("Examples:");
            using (builder.WithIndent())
            {
                int exampleNumber = 1;
                foreach (var example in helpInfo.Examples)
                {
                    builder.AppendLine($"Example {exampleNumber}");
                    using (builder.WithIndent())
                    {
                        if (example.Description != string.Empty)
                        {
                            builder.AppendLine(example.Description);
                        }
                        builder.AppendLine("> " + helpInfo.Executable + " " + example.ExampleText);
                        exampleNumber++;
                    }
                }
            }
        }

        private void PrintCommandHeader(IndentedStringBuilder builder, CommandInfo<TExit> command)
        {
            builder.AppendLine("- " + command.Name + ":");
            using (builder.WithIndent())
            {
                if (!string.IsNullOrWhiteSpace(command.Description))
                {
                    builder.AppendLine(command.Description);
                }
            }
        }

        /// <summary>
        /// Only an enum TExit can have exit codes listed. Anything else, such as int, prints no
        /// section.
        /// </summary>
        private void PrintExitCodes(IndentedStringBuilder builder)
        {
            var type = typeof(TExit);
            if (!type.IsEnum)
            {
                return;
            }

            var exitCodes = GetExitCodes(type);
            if (!exitCodes.Any(e => e.Description != null))
            {
                return;
            }

            builder.AppendLine("");
            builder.AppendLine("Exit Codes:");
            PrintExitCodes(builder, exitCodes);
        }

        /// <summary>
        /// Matches the requested numbers against the TExit enum values. If TExit is not an enum, or
        /// nothing matches, it prints the unknown-code line. If some numbers match, only those are
        /// printed and the rest are left out without notice.
        /// </summary>
        private void DescribeExitCodes(int[] exitCodes)
        {
            var codes = typeof(TExit).IsEnum
                ? GetExitCodes(typeof(TExit)).Where(e => exitCodes.Contains(e.ExitCode)).ToArray()
                : Array.Empty<(int ExitCode, string Description)>();
            if (!codes.Any())
            {
                // None of the codes matched
                Console.WriteLine("Unknown exit code(s): " + string.Join(",", exitCodes));
                return;
            }
            var builder = new IndentedStringBuilder();

            PrintExitCodes(builder, codes);
            
            Console.Write(builder);
        }

        /// <summary>
        /// Each enum member becomes a pair of its integer value and its description, in the order
        /// Enum.GetValues returns them.
        /// </summary>
        private (int ExitCode, string Description)[] GetExitCodes(Type exitCodeType)
        {
            return Enum.GetValues(exitCodeType)
                .Cast<Enum>()
                .Select(v => new ValueTuple<int, string>(Convert.ToInt32(v), GetEnumDescription(exitCodeType, v)))
                .ToArray();
        }

        private void PrintExitCodes(IndentedStringBuilder builder, (int ExitCode, string Description)[] exitCodes)
        {
            // Codes are right-aligned to the widest number. With codes 0, 1 and 10 the width is 2,
            // giving " 0: ", " 1: " and "10: ".
            int maxCodeLength = exitCodes.Select(e => e.ExitCode.ToString().Length).Max();
            foreach (var code in exitCodes)
            {
                string prefix = code.ExitCode.ToString().PadLeft(maxCodeLength);
                builder.AppendLine(prefix + ": " + code.Description);
            }
        }

        /// <summary>
        /// The member is found by the value's name, and its Description attribute is used when
        /// present. Otherwise the name itself is the text.
        /// </summary>
        private string GetEnumDescription(Type exitCodeType, Enum value)
        {
            var member = exitCodeType.GetMember(value.ToString())[0];
            var attribute = member.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }

        private void PrintFooter(IndentedStringBuilder builder)
        {
            if (string.IsNullOrWhiteSpace(helpInfo.Footer))
            {
                return;
            }

            builder.AppendLine("");
            builder.AppendLine(helpInfo.Footer);
        }

        /// <summary>
        /// Each switch name gets one dash, so "h" and "help" become "-h, -help".
        /// </summary>
        private static string GetSwitchList(IEnumerable<string> switches)
        {
            return string.Join(", ", switches.Select(s => "-" + s));
        }
    }
}
