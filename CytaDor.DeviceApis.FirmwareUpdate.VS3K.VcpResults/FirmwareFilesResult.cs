namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Result of firmware file extraction and version resolution
    /// </summary>
    public class FirmwareFilesResult
    {
        /// <summary>
        /// Gets whether the firmware files were successfully extracted and resolved
        /// </summary>
        public bool Success { get; }

        /// <summary>
        /// Gets the path to the FW binary file
        /// </summary>
        public string? FwBinaryPath { get; }

        /// <summary>
        /// Path to the UPT binary file
        /// </summary>
        public string? UptFilePath { get; }

        /// <summary>
        /// The IspPart2.iso file extracted from the firmware file
        /// </summary>
        public string? IteFirmwarePath { get; }

        /// <summary>
        /// Gets the expected system firmware version extracted from firmware filename
        /// </summary>
        public string? ExpectedSystemFirmwareVersion { get; }

        /// <summary>
        /// Gets the error result if extraction failed
        /// </summary>
        public FirmwareUpdateResult ErrorResult { get; }

        /// <summary>
        /// Initializes a firmware files result
        /// </summary>
        public FirmwareFilesResult(
            bool success,
            string? fwBinaryPath,
            string? uptFilePath,
            string? iteFirmwarePath,
            string? expectedSystemFirmwareVersion,
            FirmwareUpdateResult errorResult)
        {
            // Nothing here ties Success to the paths. The factory methods keep them consistent: a
            // success result has the FW and UPT paths and the version, while a failure result has
            // every path null.
            Success = success;
            FwBinaryPath = fwBinaryPath;
            UptFilePath = uptFilePath;
            IteFirmwarePath = iteFirmwarePath;
            ExpectedSystemFirmwareVersion = expectedSystemFirmwareVersion;
            ErrorResult = errorResult;
        }

        /// <summary>
        /// Creates a success result
        /// </summary>
        public static FirmwareFilesResult CreateSuccess(
            string fwBinaryPath,
            string uptFilePath,
            string? iteFirmwarePath,
            string expectedSystemFirmwareVersion)
        {
            // The ITE path may be null even on success, so callers must check it before use.
            return new FirmwareFilesResult(true, fwBinaryPath, uptFilePath, iteFirmwarePath, expectedSystemFirmwareVersion,
                FirmwareUpdateResult.Success("Firmware files extracted successfully"));
        }

        /// <summary>
        /// Creates a failure result
        /// </summary>
        public static FirmwareFilesResult CreateFailure(FirmwareUpdateResult errorResult)
        {
            // ErrorResult is a struct and always has a value. On success it holds a success
            // message, so callers should check Success rather than ErrorResult.
            return new FirmwareFilesResult(false, null, null, null, null, errorResult);
        }
    }
}
