namespace SoftphoneIntegrationPartInterface
{
    using System;

    /// <summary>
    /// This is used by ISoftphoneIntegrationPart.CurrentIntegrationState to communicate the current state.
    /// </summary>
    /// <remarks>
    /// <para>This class is immutable to aid in communication between threads.</para>
    /// </remarks>
    public class IntegrationState
    {
        public bool Connected { get; private set; }

        public string Information { get; private set; }

        public IntegrationState(bool connected, string information)
        {
            // Information must never be null, because Equals and GetHashCode call it without a
            // check.
            if (information == null)
            {
                throw new ArgumentNullException("information");
            }

            this.Connected = connected;
            this.Information = information;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance; strings compare by ordinal value.
            return ((obj != null) && (this.GetType() == obj.GetType()) && (this.Connected == ((IntegrationState)obj).Connected) && this.Information.Equals(((IntegrationState)obj).Information));
        }

        public override int GetHashCode()
        {
            // Hashes both fields so that states equal under Equals always share a hash code;
            // Information is never null, so this cannot throw.
            return this.Connected.GetHashCode() ^ this.Information.GetHashCode();
        }
    }
}
