namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// This is an autoincrementing sequence of packet ids.
	/// </summary>
	public class PacketIdSequence
	{
		/// <summary>
		/// Holds the last id handed out; the first call returns the id after initialId, not
		/// initialId itself.
		/// </summary>
		private PacketId sequenceNumber;

		private readonly object sequenceLock = new object();

		/// <summary>
		/// Initializes a new instance of the <see cref="PacketIdSequence"/> class.
		/// </summary>
		public PacketIdSequence(PacketId initialId)
		{
			sequenceNumber = initialId;
		}

		/// <summary>
		/// Creates a new packet ID sequence instance.
		/// </summary>
		/// <returns>The packet ID sequence.</returns>
		public static PacketIdSequence New()
		{
			return new PacketIdSequence(PacketId.New());
		}

		/// <summary>
		/// Gets the next packet id.
		/// </summary>
		/// <returns>The next packet id.</returns>
		public PacketId GetNextId()
		{
			// The lock makes read-advance-store atomic so concurrent senders never get the same
			// id.
			lock (sequenceLock)
			{
				sequenceNumber = sequenceNumber.Next();
				return sequenceNumber;
			}
		}
	}
}
