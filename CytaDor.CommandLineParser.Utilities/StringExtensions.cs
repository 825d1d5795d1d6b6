/*
 * Strips one trailing occurrence of toRemove, e.g. "BuildCommand" with "Command" gives "Build";
 * any other input comes back unchanged.
 */
namespace CytaDor.CommandLineParser.Utilities
{
    public static class StringExtensions
    {
        public static string RemoveFromEnd(this string input, string toRemove)
        {
            if (input.EndsWith(toRemove))
            {
                return input.Substring(0, input.Length - toRemove.Length);
            }

            return input;
        }
    }
}
