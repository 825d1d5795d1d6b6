using System;
using System.Collections.Generic;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Provides an abstraction for the creation of commands to be executed.
    /// </summary>
    public class CommandFactory<TExit>
    {
        /// <summary>
        /// Disposable commands created here, disposed in registration order when execution
        /// finishes.
        /// </summary>
        private readonly List<IDisposable> disposableCommands = new List<IDisposable>();

        /// <summary>
        /// Runs the overridable Cleanup hook first, then disposes every registered command.
        /// </summary>
        internal virtual void CleanupCommands()
        {
            Cleanup();

            // The list is never cleared, so a second call disposes the same commands again.
            foreach (var command in disposableCommands)
                command.Dispose();
        }

        /// <summary>
        ///     Signals that execution has finished and the command factory can perform any cleanup work if it needs to.
        /// </summary>
        public virtual void Cleanup()
        {
        }

        /// <summary>
        ///     Register a disposable created command for disposal when execution finishes.
        /// </summary>
        protected void RegisterDisposable(IDisposable disposable)
        {
            disposableCommands.Add(disposable);
        }

        /// <summary>
        /// Used as a method group for command providers; the parameters argument is passed through
        /// to Create.
        /// </summary>
        internal AsyncCommand<TExit> Create<TCommand>(object parameters) where TCommand : AsyncCommand<TExit>
        {
            return Create(typeof(TCommand), parameters);
        }

        /// <summary>
        ///     Creates the command described by the provided type.
        /// </summary>
        public virtual AsyncCommand<TExit> Create(Type commandType, object parameters)
        {
            // Only MissingMethodException is translated; any other failure from the constructor
            // propagates unchanged.
            try
            {
                var command = Activator.CreateInstance(commandType);
                // Registration happens before the cast, so an instance of the wrong type is still
                // tracked for disposal.
                if (command is IDisposable disposableCommand)
                    RegisterDisposable(disposableCommand);

                // Throws InvalidCastException if commandType does not derive from
                // AsyncCommand<TExit>.
                return (AsyncCommand<TExit>) command;
            }
            catch (MissingMethodException)
            {
                // Raised when the type has no public parameterless constructor.
                throw new CommandCreationException(
                    "Could not create the command " + commandType.Name +
                    ". If the command doesn't have a parameterless constructor, please provide a command factory that " +
                    "knows how to create it.");
            }
        }
    }
}
