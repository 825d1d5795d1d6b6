/*
 * Supplies zero as the success exit code; the boxed cast needs TExit to accept an int.
 */
namespace CytaDor.CommandLineParser
{
    internal static class ExitCode
    {
        public static TExit Success<TExit>()
        {
            return (TExit) (object) 0;
        }
    }
}
