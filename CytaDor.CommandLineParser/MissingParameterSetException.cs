namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Thrown when a parameter set failed to set any of the parameters contained within.
    /// </summary>
    public class MissingParameterSetException : MissingParameterException
    {
        /// <summary>
        /// Raised when none of the parameters that share a set name were given.
        /// </summary>
        internal MissingParameterSetException(string setName) : base("No parameters in the set '" + setName + "' were set.")
        {
            SetName = setName;
        }

        public string SetName { get; }
    }
}
