namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Used with the <see cref="Required"/> attribute to denote at least one required parameter from a set named by the <see cref="Name"/> property, must be given.
    /// </summary>
    public class RequiredSet
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Name">The name of the set.</param>
        public RequiredSet(string Name)
        {
            // Parameters declaring the same set name belong to one set.
            this.Name = Name;
        }

        /// <summary>
        /// Used to create a set of parameters that are not strictly required. For example, enable one and only one of V1, V2, and V3.
        /// </summary>
        public static readonly RequiredSet NotRequired = new RequiredSet("");

        /// <summary>
        /// Gets the name of this set.
        /// </summary>
        public string Name { get; }
    }
}
