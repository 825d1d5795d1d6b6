namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Represents the position and switch used to match an argument to a parameter.
    /// </summary>
    public class ArgumentMatch
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="index">The argument index.</param>
        /// <param name="usedSwitch">The switch used.</param>
        public ArgumentMatch(int index, string usedSwitch)
        {
            // Index is -1 only for NoMatch; otherwise it is the position of the token in the
            // argument list.
            Index = index;
            // Null means the argument was matched by type rather than by a switch.
            UsedSwitch = usedSwitch;
        }

        /// <summary>
        ///     No match, index is -1.
        /// </summary>
        public static readonly ArgumentMatch NoMatch = new ArgumentMatch(-1, null);

        /// <summary>
        ///     The index of the matched argument.
        /// </summary>
        public int Index { get; }

        /// <summary>
        ///     The used switch. Null if the property matched by type.
        /// </summary>
        public string UsedSwitch { get; }
    }
}
