/*
 * Adapts plain delegates into commands: each class keeps the delegate given at construction, and
 * Invoke calls it and returns its exit value unchanged.
 */
using System;

namespace CytaDor.CommandLineParser.Commands
{
    internal class FunctionCommand<TExit> : ParameterlessCommand<TExit>
    {
        private readonly Func<TExit> command;

        public FunctionCommand(Func<TExit> command)
        {
            this.command = command;
        }

        public override TExit Invoke()
        {
            return command.Invoke();
        }
    }

    /// <summary>
    /// The parameters object is passed straight through to the delegate. Its type must be a class
    /// with a parameterless constructor.
    /// </summary>
    internal class FunctionCommand<TExit, T> : Command<TExit, T> where T : class, new()
    {
        private readonly Func<T, TExit> command;

        public FunctionCommand(Func<T,TExit> command)
        {
            this.command = command;
        }

        public override TExit Invoke(T parameters)
        {
            return command.Invoke(parameters);
        }
    }
}
