using System.Threading.Tasks;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Provides the base class for asynchronous commands without parameters.
    /// </summary>
    public abstract class AsyncCommand<TExit>
    {
        /// <summary>
        /// Non-generic entry point used by the command line, which only knows the parameters as
        /// object. The base returns null, so a subclass must override one of these.
        /// </summary>
        internal virtual Task<TExit> InvokeAsync(object parameters)
        {
            return null;
        }

        /// <summary>
        /// The command line always calls this overload; it forwards to the one without args unless
        /// a subclass overrides it.
        /// </summary>
        internal virtual Task<TExit> InvokeAsync(object parameters, string[] args)
        {
            return InvokeAsync(parameters);
        }
    }

    /// <summary>
    ///     Provides the base class for asynchronous command types.
    /// </summary>
    /// <typeparam name="TExit">The type of code to exit the command with. 'int' is a common choice.</typeparam>
    /// <typeparam name="TParameter">The type containing the command parameters.</typeparam>
    public abstract class AsyncCommand<TExit, TParameter> : AsyncCommand<TExit>, IParameterizedCommand
        where TParameter : class, new()
    {
        /// <summary>
        /// The cast yields null when the object is not a TParameter, so the typed overload then
        /// receives null rather than throwing.
        /// </summary>
        internal override Task<TExit> InvokeAsync(object parameters)
        {
            return InvokeAsync(parameters as TParameter);
        }

        /// <summary>
        /// Bridges the object-typed call from the command line to the typed overload that also
        /// receives the raw args.
        /// </summary>
        internal override Task<TExit> InvokeAsync(object parameters, string[] args)
        {
            return InvokeAsync(parameters as TParameter, args);
        }

        /// <summary>
        ///     Invokes the command asynchronously with the provided parameters.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        public virtual Task<TExit> InvokeAsync(TParameter parameters)
        {
            // Default result when neither InvokeAsync overload is overridden: default(TExit), for
            // example 0 for int.
            return Task.FromResult(default(TExit));
        }

        /// <summary>
        ///     Invokes the command asynchronously with the provided parameters and arguments.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        /// <param name="args">The arguments provided to the command.</param>
        public virtual Task<TExit> InvokeAsync(TParameter parameters, string[] args)
        {
            // Forwarding keeps a subclass working when it overrides only the overload without
            // args.
            return InvokeAsync(parameters);
        }
    }

    /// <summary>
    ///     Provides the base class for synchronous commands without parameters.
    /// </summary>
    public abstract class Command<TExit> : AsyncCommand<TExit>
    {
        /// <summary>
        /// Wraps the synchronous result in a completed task, so Invoke runs entirely on the calling
        /// thread.
        /// </summary>
        internal override Task<TExit> InvokeAsync(object parameters)
        {
            return Task.FromResult(Invoke(parameters));
        }

        /// <summary>
        /// Synchronous counterpart for the args overload; the result is wrapped in a completed
        /// task.
        /// </summary>
        internal override Task<TExit> InvokeAsync(object parameters, string[] args)
        {
            return Task.FromResult(Invoke(parameters, args));
        }

        /// <summary>
        /// Returns default(TExit) unless a subclass overrides it.
        /// </summary>
        internal virtual TExit Invoke(object parameters)
        {
            return default(TExit);
        }

        /// <summary>
        /// Forwards to the overload without args unless overridden.
        /// </summary>
        internal virtual TExit Invoke(object parameters, string[] args)
        {
            return Invoke(parameters);
        }
    }

    /// <summary>
    ///     Provides the base class for synchronous command types.
    /// </summary>
    /// <typeparam name="TExit">The type of code to exit the command with. 'int' is a common choice.</typeparam>
    /// <typeparam name="TParameter">The type containing the command parameters.</typeparam>
    public abstract class Command<TExit, TParameter> : AsyncCommand<TExit, TParameter>
        where TParameter : class, new()
    {
        /// <summary>
        ///     Invokes the command asynchronously with the provided parameters.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        public override Task<TExit> InvokeAsync(TParameter parameters)
        {
            // Runs Invoke synchronously; its result becomes an already completed task.
            return Task.FromResult(Invoke(parameters));
        }

        /// <summary>
        ///     Invokes the command asynchronously with the provided parameters and arguments.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        /// <param name="args">The arguments provided to the command.</param>
        public override Task<TExit> InvokeAsync(TParameter parameters, string[] args)
        {
            // Both async overloads route through Invoke, so synchronous subclasses only override
            // Invoke.
            return Task.FromResult(Invoke(parameters, args));
        }

        /// <summary>
        ///     Invokes the command with the provided parameters.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        public virtual TExit Invoke(TParameter parameters)
        {
            // Returned when neither Invoke overload is overridden.
            return default(TExit);
        }

        /// <summary>
        ///     Invokes the command with the provided parameters and arguments.
        /// </summary>
        /// <param name="parameters">The parameters provided to this command.</param>
        /// <param name="args">The arguments provided to the command.</param>
        public virtual TExit Invoke(TParameter parameters, string[] args)
        {
            // Forwarding lets a subclass override only the overload without args.
            return Invoke(parameters);
        }
    }
}
