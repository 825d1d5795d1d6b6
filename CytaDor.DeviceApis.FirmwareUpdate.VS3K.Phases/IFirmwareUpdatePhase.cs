using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// A single phase of the VS3K firmware update pipeline.
	/// </summary>
	public interface IFirmwareUpdatePhase
	{
		/// <summary>
		/// Executes the phase.
		/// </summary>
		/// <param name="context">The firmware update context.</param>
		/// <param name="currentPhase">Current phase number.</param>
		/// <param name="totalPhases">Total number of phases.</param>
		Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases);
	}
}
