/*
 * Renders a precondition status view as a single output string.
 */
namespace CydaZo.View.Preconditions
{
    public interface IPreconditionFormatter
    {
        string Format(PreconditionStatusView statusView);
    }
}
