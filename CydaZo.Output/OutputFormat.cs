/*
 * Selects formatter output style; an unset value defaults to Tabular, the first member, which is
 * zero.
 */
namespace CydaZo.Output
{
    public enum OutputFormat
    {
        Tabular,
        Json
    }
}
