namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Reports progress of a firmware update phase.
	/// </summary>
	/// <param name="currentPhase">Current phase number.</param>
	/// <param name="totalPhases">Total number of phases.</param>
	/// <param name="phaseDescription">Description of the current phase.</param>
	/// <param name="statusMessage">Optional status message.</param>
	public delegate void ProgressReporter(int currentPhase, int totalPhases, string phaseDescription, string? statusMessage = null);
}
