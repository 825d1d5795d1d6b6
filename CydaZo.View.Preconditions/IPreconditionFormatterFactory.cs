/*
 * Returns the precondition formatter for the requested OutputFormat.
 */
using CydaZo.Output;

namespace CydaZo.View.Preconditions
{
    public interface IPreconditionFormatterFactory
    {
        IPreconditionFormatter GetFormatter(OutputFormat outputFormat);
    }
}
