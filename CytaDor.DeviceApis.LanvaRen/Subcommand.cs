using CytaDor.DeviceApis.ModelBase;
using System.Linq;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Represents a Subcommand as used in the GN Protocol.
    /// </summary>
    /// <seealso cref="CytaDor.DeviceApis.ModelBase.Enumeration" />
    /// <seealso cref="System.IEquatable{Subcommand}" />
    public abstract class Subcommand : Enumeration, System.IEquatable<Subcommand>
    {
        /// <summary>
        /// Supports requires a non-null array. The constructor does not check it.
        /// </summary>
        private PacketType[] supportedAttributes;

        /// <summary>
        /// Initializes a new instance of the <see cref="Subcommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="supportedAttributes">The packet types that this <see cref="Subcommand" /> supports.</param>
        protected Subcommand(Command command, int id, string name, params PacketType[] supportedAttributes) : base(id, name)
        {
            this.supportedAttributes = supportedAttributes;
            this.Command = command;
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public Command Command { get; }

        /// <summary>
        /// Determines whether this <see cref="Subcommand"/> supports the provided <see cref="PacketType" />.
        /// </summary>
        /// <param name="packetType">Type of the packet.</param>
        /// <returns>True if the command supports the packet, otherwise false.</returns>
        public bool Supports(PacketType packetType)
        {
            // A linear search over a handful of entries.
            return this.supportedAttributes.Contains(packetType);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty => this is EmptySubcommand;

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator ==(Subcommand a, Subcommand b)
        {
            // Two nulls are equal. A null and a non-null value are not.
            if (a is null)
            {
                return b is null;
            }
            return a.Equals(b);
        }

        /// <summary>
        /// Implements the != operator.
        /// </summary>
        /// <param name="a">A.</param>
        /// <param name="b">The b.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator !=(Subcommand a, Subcommand b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Subcommand);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(Subcommand other)
        {
            // Equality uses only Id and Command. The name and the supported packet types play no
            // part in it.
            return other is object
                && this.Id == other.Id
                && this.Command == other.Command;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="int" /> code for this <see cref="System.Object" />, suitable for use in hashing
        /// algorithms and data structures such as a hash table.
        /// </returns>
        
        public override int GetHashCode()
        {
            // Combines the same two fields that Equals compares, so equal subcommands always hash
            // alike.
            var hashCode = 1460282102;
            hashCode = hashCode * -1521134295 + this.Command.GetHashCode();
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            return hashCode;
        }
    }
}
