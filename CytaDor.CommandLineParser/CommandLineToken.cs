/*
 * One argument value with its original position and a flag set once it is claimed.
 */
namespace CytaDor.CommandLineParser
{
    public class CommandLineToken
    {
        public CommandLineToken(string value, int index)
        {
            Value = value;
            Index = index;
        }

        public string Value { get; }
        public int Index { get; }
        public bool Matched { get; set; }
    }
}
