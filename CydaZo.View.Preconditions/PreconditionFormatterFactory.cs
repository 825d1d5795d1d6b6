/*
 * Returns the formatter for the requested output format. Both formatters are injected once, so
 * every request for the same format returns the same object.
 */
using CydaZo.Output;
using System;

namespace CydaZo.View.Preconditions
{
    internal class PreconditionFormatterFactory : IPreconditionFormatterFactory
    {
        private readonly JsonPreconditionFormatter jsonFormatter;
        private readonly TabularPreconditionFormatter tabularFormatter;

        public PreconditionFormatterFactory(JsonPreconditionFormatter jsonFormatter, TabularPreconditionFormatter tabularFormatter)
        {
            this.jsonFormatter = jsonFormatter;
            this.tabularFormatter = tabularFormatter;
        }

        /// <summary>
        /// Any OutputFormat value other than Tabular or Json throws InvalidOperationException, and
        /// the message names the value.
        /// </summary>
        public IPreconditionFormatter GetFormatter(OutputFormat outputFormat)
                => outputFormat switch
                {
                    OutputFormat.Tabular => tabularFormatter,
                    OutputFormat.Json => jsonFormatter,
                    _ => throw new InvalidOperationException($"Unknown output format: {outputFormat}")
                };
    }
}
