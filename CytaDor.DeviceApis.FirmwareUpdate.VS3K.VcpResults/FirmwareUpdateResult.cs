namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents the result of a firmware update operation
    /// </summary>
    public struct FirmwareUpdateResult
    {
        /// <summary>
        /// Gets or sets whether the operation was successful
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Gets or sets the result message
        /// </summary>
        public string? Message { get; set; }

        /// <summary>
        /// Gets or sets detailed error information if the operation failed
        /// </summary>
        public string? Details { get; set; }

        /// <summary>
        /// Initializes a new instance of the FirmwareUpdateResult struct
        /// </summary>
        /// <param name="isSuccess">Whether the operation was successful</param>
        /// <param name="message">Result message</param>
        /// <param name="details">Detailed error information (for failures)</param>
        public FirmwareUpdateResult(bool isSuccess, string? message, string? details = null)
        {
            // A default-constructed instance has IsSuccess false and a null Message.
            IsSuccess = isSuccess;
            Message = message;
            Details = details;
        }

        /// <summary>
        /// Creates a successful result
        /// </summary>
        /// <param name="message">Success message</param>
        /// <returns>Success result</returns>
        public static FirmwareUpdateResult Success(string message = "Firmware update completed successfully")
        {
            return new FirmwareUpdateResult(true, message);
        }

        /// <summary>
        /// Creates a failure result
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="details">Detailed error information</param>
        /// <returns>Failure result</returns>
        public static FirmwareUpdateResult Failure(string message, string? details = null)
        {
            return new FirmwareUpdateResult(false, message, details);
        }

        public override readonly string ToString()
        {
            if (IsSuccess)
            {
                return $"Success: {Message}";
            }
            else if (Details != null)
            {
                // Details are shown only for failures and only when they are set.
                return $"Error: {Message}\nDetails: {Details}";
            }
            else
            {
                return $"Error: {Message}";
            }
        }
    }
}
