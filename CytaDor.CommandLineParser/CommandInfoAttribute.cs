using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Properties of a command.
    /// </summary>
    public class CommandInfoAttribute : Attribute
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="name">The name of the command. This will be shown to users as they navigate through the args.</param>
        public CommandInfoAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        ///     Gets the name of the command.
        /// </summary>
        public string Name { get; }

        /// <summary>
        ///     Gets or sets the description of the command. Users will see this when they seek help with their command line.
        /// </summary>
        public string Description { get; set; }
    }
}
