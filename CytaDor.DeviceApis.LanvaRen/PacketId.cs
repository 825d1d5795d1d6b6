using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Value object that represents a packet id.
    /// </summary>
    public sealed class PacketId : IEquatable<PacketId>
    {
        /// <summary>
        /// A single generator serves every call to New, so it is seeded once, not per id.
        /// </summary>
        private static readonly Random Random = new Random();
        /// <summary>
        /// Unset is tracked apart from Value because 0 is a valid id.
        /// </summary>
        private bool unset;

        /// <summary>
        /// Initializes a new instance of the <see cref="PacketId"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public PacketId(byte value)
        {
            this.Value = value;
        }

        private PacketId()
        {
            // Value stays 0 until EnsureId fills it.
            this.unset = true;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public byte Value { get; private set; }

        /// <summary>
        /// Create a new random <see cref="PacketId"/>.
        /// </summary>
        /// <returns>A random <see cref="PacketId"/>.</returns>
        public static PacketId New()
        {
            // The upper bound of Next is exclusive, so adding 1 makes 255 reachable. Ids range
            // from 0 to 255.
            return new PacketId((byte)Random.Next(byte.MinValue, byte.MaxValue + 1));
        }

        /// <summary>
        /// Create a new unset <see cref="PacketId"/>.
        /// </summary>
        /// <returns>A unset <see cref="PacketId"/>.</returns>
        public static PacketId Unset()
        {
            return new PacketId();
        }

        /// <summary>
        /// Gets the next <see cref="PacketId"/>.
        /// </summary>
        /// <returns>The next <see cref="PacketId"/>.</returns>
        public PacketId Next()
        {
            // The id wraps after the top value, so 0xFE becomes 0xFF and then 0x00.
            return new PacketId(this.Value == 0xFF ? (byte)0 : (byte)(this.Value + 1));
        }

        /// <summary>
        /// Ensures that this <see cref="PacketId"/> has a value by using the provided <see cref="PacketIdSequence"/> to generate the next value.
        /// </summary>
        /// <param name="sequence">The sequence.</param>
        public void EnsureId(PacketIdSequence sequence)
        {
            // Only the first call draws from the sequence. Because this instance is changed in
            // place, every holder of the reference sees the new value.
            if (this.unset)
            {
                this.Value = sequence.GetNextId().Value;
                this.unset = false;
            }
        }

        /// <summary>
        /// Implementation of the <see cref="op_Equality"/> operator.
        /// </summary>
        /// <param name="a">The left operand.</param>
        /// <param name="b">The right operand.</param>
        /// <returns>true if both packet id are equal, otherwise false.</returns>
        public static bool operator==(PacketId a, PacketId b)
        {
            // Only Value is compared, not the unset flag, so an unset id equals new PacketId(0).
            if (a is object)
            {
                // Equals tests other != null, which comes back here with b null and stops at that
                // null test.
                return a.Equals(b);
            }

            // Two null references are equal.
            return b is null;
        }

        /// <summary>
        /// Implementation of the <see cref="op_Inequality"/> operator.
        /// </summary>
        /// <param name="a">The left operand.</param>
        /// <param name="b">The right operand.</param>
        /// <returns>false if both packet id are equal, otherwise true.</returns>
        public static bool operator!=(PacketId a, PacketId b)
        {
            return !(a == b)
;
        }

        /// <inheritdoc cref="object.Equals(object)"/>
        public override bool Equals(object obj) => this.Equals(obj as PacketId);

        /// <inheritdoc />
        public bool Equals(PacketId other) => other != null && other.Value == this.Value;

        /// <inheritdoc cref="object.GetHashCode"/>
        public override int GetHashCode() => this.Value.GetHashCode();

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            // Renders the value as a decimal number.
            return this.Value.ToString();
        }
    }
}
