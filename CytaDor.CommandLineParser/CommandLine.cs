using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.CommandLineParser.Commands;
using CytaDor.CommandLineParser.Help;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Provides a simple API for parsing a set of command line arguments into strongly typed property bags. Commands
    ///     are matched to the provided args by comparing the switches defined on the command with the arguments. The
    ///     strongly typed property bag defined for a command is chosen
    ///     by to comparing a score based on how many actual arguments map to the states of the properties in the property
    ///     bag.
    /// </summary>
    public class CommandLine : CommandLine<int>
    {
    }

    /// <summary>
    ///     Provides a simple API for parsing a set of command line arguments into strongly typed property bags. Commands
    ///     are matched to the provided args by comparing the switches defined on the command with the arguments. The
    ///     strongly typed property bag defined for a command is chosen
    ///     by to comparing a score based on how many actual arguments map to the states of the properties in the property
    ///     bag.
    /// </summary>
    public class CommandLine<TExit>
    {
        /// <summary>
        /// Registration order is the order in which selection evaluates the commands.
        /// </summary>
        private readonly List<CommandInfo<TExit>> commands = new List<CommandInfo<TExit>>();
        private readonly CommandFactory<TExit> commandFactory;
        /// <summary>
        /// Used only when selection returns null; it is also registered as a normal command.
        /// </summary>
        private CommandInfo<TExit> defaultCommand;


        private HelpInfo helpInfo;
        private Func<TExit> helpExitCodeProvider;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public CommandLine() : this(new CommandFactory<TExit>())
        {
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="commandFactory">
        ///     An interface that knows how to construct commands. This should be provided if the command
        ///     doesn't implement a parameterless constructor or you require some other
        ///     logic for constructing or managing command instances.
        /// </param>
        public CommandLine(CommandFactory<TExit> commandFactory)
        {
            this.commandFactory = commandFactory;
        }

        /// <summary>
        ///     Gets the type of the last command selected for execution.
        /// </summary>
        public Type LastCommand { get; private set; }

        /// <summary>
        ///     Registers a command with the command line. The command must have a parameterless constructor
        ///     or a command factory
        ///     must provide a means of resolution. All public writeable properties are registered as parameters.
        /// </summary>
        /// <typeparam name="TCommand">The type of command to register.</typeparam>
        public CommandLine<TExit> AddCommand<TCommand>() where TCommand : AsyncCommand<TExit>, IParameterizedCommand
        {
            // The factory's Create is the provider, so the factory owns creation and disposal.
            return AddCommand(CommandInfo<TExit>.From<TCommand>(commandFactory.Create<TCommand>));
        }

        /// <summary>
        ///     Registers a command with the command line.
        /// </summary>
        /// <typeparam name="TParam">The type containing the command parameters.</typeparam>
        /// <param name="command">An instance of the command to execute.</param>
        public CommandLine<TExit> AddCommand<TParam>(AsyncCommand<TExit, TParam> command) where TParam : class, new()
        {
            return AddCommand(CommandInfo<TExit>.From(command));
        }

        /// <summary>
        /// The delegate runs on the first CreateCommand call, not at registration time.
        /// </summary>
        public CommandLine<TExit> AddCommand<TCommand>(Func<TCommand> command) where TCommand : AsyncCommand<TExit>, IParameterizedCommand
        {
            return AddCommand(CommandInfo<TExit>.From<TCommand>(_ => command()));
        }

        /// <summary>
        ///     Adds a command for use when no parameters are provided.
        /// </summary>
        /// <param name="command">An instance of the command to execute.</param>
        /// <param name="switches">The switches that select the command.</param>
        public CommandLine<TExit> AddCommand(ParameterlessCommand<TExit> command, params string[] switches)
        {
            // An empty name suppresses name derivation for the parameterless command.
            return AddCommand(CommandInfo<TExit>.From("", command, switches));
        }

        /// <summary>
        ///     Adds a command for use when no parameters are provided.
        /// </summary>
        /// <param name="switches">The switches that select the command.</param>
        public CommandLine<TExit> AddCommand<TCommand>(params string[] switches) where TCommand : ParameterlessCommand<TExit>
        {
            return AddCommand(CommandInfo<TExit>.From<TCommand>("", commandFactory.Create<TCommand>, switches));
        }

        /// <summary>
        ///     The command to execute when no command line arguments are provided. Even if you provide a default command, the
        ///     user may use help commands to querie the command line for supported arguments.
        /// </summary>
        /// <typeparam name="TCommand">The type of command to register.</typeparam>
        public CommandLine<TExit> AddDefaultCommand<TCommand>()
            where TCommand : AsyncCommand<TExit>, IParameterizedCommand
        {
            // Also added to the list, so it can be selected by arguments and not only as a
            // fallback.
            defaultCommand = CommandInfo<TExit>.From<TCommand>(commandFactory.Create<TCommand>);
            return AddCommand(defaultCommand);
        }

        /// <summary>
        ///     The command to execute when no command line arguments are provided. Even if you provide a default command, the
        ///     user may use help commands to querie the command line for supported arguments.
        /// </summary>
        /// <typeparam name="TParam">The type containing the command parameters.</typeparam>
        /// <param name="command">An instance of the command to execute.</param>
        public CommandLine<TExit> AddDefaultCommand<TParam>(AsyncCommand<TExit, TParam> command)
            where TParam : class, new()
        {
            defaultCommand = CommandInfo<TExit>.From(command);
            return AddCommand(defaultCommand);
        }

        /// <summary>
        ///     Registers help information with the command line. The help command will allow users to gain a better understanding
        ///     of allowed switches on a command.
        /// </summary>
        /// <param name="helpInfo">The help information to display.</param>
        public CommandLine<TExit> AddHelpCommand(HelpInfo helpInfo)
        {
            // ExitCode.Success casts boxed 0, so this throws unless TExit is int.
            return AddHelpCommand(helpInfo, ExitCode.Success<TExit>);
        }

        /// <summary>
        ///     Registers help information with the command line. The help command will allow users to gain a better understanding
        ///     of allowed switches on a command.
        /// </summary>
        /// <param name="helpInfo">The help information to display.</param>
        /// <param name="exitCodeProvider">A function that provides the exit code when help is displayed.</param>
        public CommandLine<TExit> AddHelpCommand(HelpInfo helpInfo, Func<TExit> exitCodeProvider)
        {
            this.helpInfo = helpInfo;
            helpExitCodeProvider = exitCodeProvider;
            return this;
        }

        /// <summary>
        /// Throws if AddHelpCommand was not called, since helpInfo is then null for the help
        /// command.
        /// </summary>
        public void ShowHelp()
        {
            var helpCommand = new HelpCommand<TExit>(helpInfo, commands, helpExitCodeProvider);
            helpCommand.Invoke(new HelpParameters {ShowHelp = true});
        }

        private CommandLine<TExit> AddCommand(CommandInfo<TExit> command)
        {
            commands.Add(command);
            return this;
        }

        /// <summary>
        ///     Invokes the command line with the registered commands. Command registration order should dictate precedence
        ///     in ambiguous cases.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        public async Task<TExit> InvokeAsync(string[] args)
        {
            // The finally block disposes the created commands even when parsing or the command
            // throws.
            try
            {
                // Awaiting here keeps cleanup from running until the command's task completes.
                return await PerformInvokeAsync(args);
            }
            finally
            {
                commandFactory.CleanupCommands();
            }
        }

        private Task<TExit> PerformInvokeAsync(string[] args)
        {
            var arguments = CommandLineArguments.From(args);
            // A copy, so the help command added below is not kept between invocations.
            var commands = new List<CommandInfo<TExit>>(this.commands);

            if (helpInfo != null)
            {
                // The help command receives the registered list without itself, so help does not
                // list help.
                var helpCommand = new HelpCommand<TExit>(helpInfo, this.commands, helpExitCodeProvider);
                commands.Add(CommandInfo<TExit>.From(helpCommand));
            }

            var selector = new CommandSelector<TExit>(new CommandInfoCollection<TExit>(commands));
            // The selector throws AmbiguousCommandException when two commands fully match.
            var command = selector.SelectCommand(arguments) ?? defaultCommand;

            if (command == null)
                throw new NoMatchingCommandException(args);

            // Parameterless commands have no ParameterType and receive a plain object.
            var parameters = command.ParameterType != null
                ? parameterParser.ParseAndValidateParameters(command.ParameterType, arguments)
                : new object();

            // Created before ClaimSelectors, which needs the cached instance to recognise
            // parameterless commands.
            var commandInstance = command.CreateCommand(parameters);
            command.ClaimSelectors(arguments);
            
            LastCommand = commandInstance.GetType();
            
            return commandInstance.InvokeAsync(parameters, args);
        }

        /// <summary>
        /// Shared across all instances and generic arguments of CommandLine.
        /// </summary>
        private static readonly ParameterParser parameterParser = new ParameterParser();
    }
}
