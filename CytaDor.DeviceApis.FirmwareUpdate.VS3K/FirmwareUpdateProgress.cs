namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Represents the progress state of a firmware update operation.
    /// </summary>
    public class FirmwareUpdateProgress
    {
        /// <summary>
        /// Gets or sets the current phase number (1-based).
        /// </summary>
        public int CurrentPhase { get; set; }
        
        /// <summary>
        /// Gets or sets the total number of phases.
        /// </summary>
        public int TotalPhases { get; set; }
        
        /// <summary>
        /// Gets or sets the percentage complete (0-100).
        /// </summary>
        public int PercentComplete { get; set; }
        
        /// <summary>
        /// Gets or sets the description of the current phase.
        /// </summary>
        public string PhaseDescription { get; set; }
        
        /// <summary>
        /// Gets or sets an optional status message providing more details.
        /// </summary>
        public string StatusMessage { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareUpdateProgress"/> class.
        /// </summary>
        /// <param name="currentPhase">The current phase number (1-based).</param>
        /// <param name="totalPhases">The total number of phases.</param>
        /// <param name="phaseDescription">The description of the current phase.</param>
        /// <param name="statusMessage">Optional status message.</param>
        public FirmwareUpdateProgress(int currentPhase, int totalPhases, string phaseDescription, string statusMessage = null)
        {
            CurrentPhase = currentPhase;
            TotalPhases = totalPhases;
            // Truncates toward zero, so 2 of 3 phases gives 66, not 67. A zero or negative phase
            // total yields 0 instead of dividing by zero. Nothing clamps the result, so a current
            // phase above the total gives more than 100.
            PercentComplete = totalPhases > 0 ? (int)((currentPhase * 100.0) / totalPhases) : 0;
            PhaseDescription = phaseDescription;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// Returns a string representation of the progress.
        /// </summary>
        public override string ToString()
        {
            // Phase numbers are shown as stored, so phase 2 of 5 reads "Phase 2/5: ..." whatever
            // PercentComplete holds.
            var result = $"Phase {CurrentPhase}/{TotalPhases}: {PhaseDescription}";
            // An empty status message is treated like null, so no dangling " - " separator is
            // appended.
            if (!string.IsNullOrEmpty(StatusMessage))
            {
                result += $" - {StatusMessage}";
            }
            return result;
        }
    }
}
