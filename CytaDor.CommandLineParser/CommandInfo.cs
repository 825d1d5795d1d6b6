using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CytaDor.CommandLineParser.Commands;
using CytaDor.CommandLineParser.Utilities;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Non-generic helpers so TExit can be inferred from the command argument.
    /// </summary>
    internal static class CommandInfo
    {
        public static CommandInfo<TExit> From<TExit, TParameter>(AsyncCommand<TExit, TParameter> command)
            where TParameter : class, new()
        {
            return CommandInfo<TExit>.From(command);
        }

        /// <summary>
        ///     Creates a command info structure for a parameterless command. The command name is derived from the
        ///     command type.
        /// </summary>
        /// <param name="command">An instance of the command to execute.</param>
        /// <param name="switches">The switches that select the command.</param>
        internal static CommandInfo<TExit> From<TExit>(ParameterlessCommand<TExit> command, string[] switches)
        {
            // The name comes from the attribute or the type name of the command's own type.
            var type = command.GetType();
            var info = type.GetCustomAttribute<CommandInfoAttribute>();
            return new CommandInfo<TExit>(info?.Name ?? type.Name.RemoveFromEnd("Command"), info?.Description,
                _ => command, new[] { new SwitchInfo(switches) });
        }

        /// <summary>
        /// An empty name is kept as it is, since only null triggers name derivation.
        /// </summary>
        internal static CommandInfo<TExit> From<TExit>(string name, ParameterlessCommand<TExit> command, string[] switches)
        {
            return CommandInfo<TExit>.From(name, command, switches);
        }
    }

    /// <summary>
    ///     Provides information about a command for the purposes of interfacing with a command line.
    /// </summary>
    internal class CommandInfo<TExit> : IEnumerable<IParameterInfo>
    {
        /// <summary>
        /// Called at most once; its result is cached in the command field.
        /// </summary>
        private readonly Func<object, AsyncCommand<TExit>> commandProvider;
        private readonly IReadOnlyList<IParameterInfo> parameters;

        /// <summary>
        /// Set on the first CreateCommand call and reused afterwards.
        /// </summary>
        private AsyncCommand<TExit> command;

        /// <summary>
        ///     Creates a new command info structure.
        /// </summary>
        /// <param name="name">The command name.</param>
        /// <param name="description">A description of the command.</param>
        /// <param name="commandProvider">A function that provides the command to execute.</param>
        /// <param name="parameters">The parameters of the command.</param>
        public CommandInfo(string name, string description, Func<object, AsyncCommand<TExit>> commandProvider,
            IParameterInfo[] parameters)
        {
            Name = name;
            // Null descriptions become empty strings, so help output never sees null.
            Description = description ?? "";
            this.commandProvider = commandProvider;
            this.parameters = parameters;
        }

        /// <summary>
        /// Wraps a ready instance; the provider ignores the parameters it receives.
        /// </summary>
        internal static CommandInfo<TExit> From(string name, ParameterlessCommand<TExit> command, string[] switches)
        {
            return From<ParameterlessCommand<TExit>>(name, _ => command, switches);
        }

        internal static CommandInfo<TExit> From<TCommand>(string name,
            Func<object, AsyncCommand<TExit>> commandProvider, string[] switches)
            where TCommand : ParameterlessCommand<TExit>
        {
            // A parameterless command exposes a single SwitchInfo parameter built from its
            // switches.
            var info = typeof(TCommand).GetCustomAttribute<CommandInfoAttribute>();

            // Only null derives a name; for example, a type named VersionCommand with no attribute
            // becomes "Version".
            if (name == null)
                name = info?.Name ?? typeof(TCommand).Name.RemoveFromEnd("Command");
            var description = info?.Description;

            // ParameterType stays null, so parsing is skipped and a plain object is passed as
            // parameters.
            return new CommandInfo<TExit>(name, description, commandProvider, new[]
            {
                new SwitchInfo(switches)
            });
        }

        /// <summary>
        /// The provider always returns the given instance, so CreateCommand never creates a new
        /// one.
        /// </summary>
        public static CommandInfo<TExit> From<TParam>(AsyncCommand<TExit, TParam> command)
            where TParam : class, new()
        {
            return From(_ => command, command.GetType(), typeof(TParam));
        }

        /// <summary>
        /// The last generic argument of the AsyncCommand&lt;,&gt; base is taken as the parameter
        /// type; for a command deriving from AsyncCommand&lt;int, Opts&gt;, that is Opts.
        /// </summary>
        public static CommandInfo<TExit> From<TCommand>(Func<object, AsyncCommand<TExit>> commandProvider)
            where TCommand : AsyncCommand<TExit>, IParameterizedCommand
        {
            return From<TCommand>(commandProvider, typeof(TCommand).GetGenericParameterTypes(typeof(AsyncCommand<,>)).Last());
        }

        private static CommandInfo<TExit> From<TCommand>(Func<object, AsyncCommand<TExit>> commandProvider, Type parameterType)
            where TCommand : AsyncCommand<TExit>, IParameterizedCommand
        {
            return From(commandProvider, typeof(TCommand), parameterType);
        }

        /// <summary>
        /// Parameter metadata comes from the public properties of the parameter type; the name is
        /// the attribute's name, or the type name without a trailing "Command".
        /// </summary>
        private static CommandInfo<TExit> From(Func<object, AsyncCommand<TExit>> commandProvider, Type commandType,
            Type parameterType)
        {
            var paramInfo = ParameterInfo.From(parameterType);
            var commandInfo = commandType.GetCustomAttribute<CommandInfoAttribute>();
            var name = commandInfo?.Name ?? commandType.Name.RemoveFromEnd("Command");
            var description = commandInfo?.Description;

            return new CommandInfo<TExit>(name, description, commandProvider, paramInfo)
            {
                ParameterType = parameterType
            };
        }

        /// <summary>
        /// Same as the overload above, but with the parameter type known statically.
        /// </summary>
        public static CommandInfo<TExit> From<TCommand, TParam>(Func<object, TCommand> commandProvider)
            where TCommand : AsyncCommand<TExit, TParam>
            where TParam : class, new()
        {
            var paramInfo = ParameterInfo.From(typeof(TParam));
            var commandInfo = typeof(TCommand).GetCustomAttribute<CommandInfoAttribute>();
            var name = commandInfo?.Name ?? typeof(TCommand).Name.RemoveFromEnd("Command");
            var description = commandInfo?.Description;

            return new CommandInfo<TExit>(name, description, commandProvider, paramInfo)
            {
                ParameterType = typeof(TParam)
            };
        }

        /// <summary>
        /// A null name becomes an empty string. No description is set, so it is the empty string.
        /// </summary>
        internal static CommandInfo<TExit> From<TParam>(string name, FunctionCommand<TExit, TParam> command) 
            where TParam : class, new()
        {
            var commandName = name ?? "";
            var commandProvider = new Func<object, AsyncCommand<TExit>>(_ => command);
            var commandInfo = ParameterInfo.From(typeof(TParam));

            // default here is a null description, which the constructor turns into an empty
            // string.
            return new CommandInfo<TExit>(commandName, default, commandProvider, commandInfo)
            {
                ParameterType = typeof(TParam)
            };
        }

        public IEnumerator<IParameterInfo> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        ///     Construct a command with the provided parameters. If the command was previously constructed, the same
        ///     instance will be returned.
        /// </summary>
        public AsyncCommand<TExit> CreateCommand(object parameters)
        {
            // Later calls ignore their parameters and return the first instance.
            return command ?? (command = commandProvider.Invoke(parameters));
        }

        /// <summary>
        ///     The name of this command.
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     The description of this command.
        /// </summary>
        public string Description { get; }

        /// <summary>
        ///     The type of the parameter object provided to the command. Property names of this type match against command
        ///     arguments to determine
        ///     if this command is selected during parsing.
        /// </summary>
        public Type ParameterType { get; protected set; }

        /// <summary>
        ///     Determines how well the given arguments matches this command.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        internal CommandLineMatch<TExit> Matches(CommandLineArguments args)
        {
            // A parameter counts as matched if any argument matches it. This matching does not
            // mark tokens as used.
            var requiredParameters = parameters.Where(p => p.IsRequired).ToList();
            var matchedRequiredParameters = requiredParameters.Where(p => args.Any(arg => p.GetMatch(arg).Matches))
                .ToList();
            var matchedParameters = parameters.Where(p => args.Any(arg => p.GetMatch(arg).Matches)).ToList();

            // These counts feed IsMatch and Score in CommandSelector.
            return new CommandLineMatch<TExit>(this, requiredParameters.Count, matchedRequiredParameters.Count,
                matchedParameters.Count);
        }

        /// <summary>
        /// Only acts once the command has been created, because it checks the cached instance.
        /// </summary>
        internal void ClaimSelectors(CommandLineArguments args)
        {
            // Marks the selecting switch tokens as used, so they are not reported as unmatched.
            if (command is ParameterlessCommand<TExit>)
            {
                foreach (var param in parameters)
                    args.MarkUsed(param);
            }
        }
    }
}
