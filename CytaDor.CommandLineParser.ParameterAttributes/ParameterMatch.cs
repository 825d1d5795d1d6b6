/*
 * Result of testing a token against switches: whether it matched, and which switch string did.
 */
namespace CytaDor.CommandLineParser.ParameterAttributes
{
    public class ParameterMatch
    {
        public ParameterMatch(bool matches, string usedSwitch)
        {
            Matches = matches;
            UsedSwitch = usedSwitch;
        }

        public bool Matches { get; }
        public string UsedSwitch { get; }
    }
}
