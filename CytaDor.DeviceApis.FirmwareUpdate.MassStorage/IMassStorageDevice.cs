namespace CytaDor.DeviceApis.FirmwareUpdate.MassStorage
{
    /// <summary>
    /// Reports the progress of a copy in percent (0-100); setting cancel stops the copy.
    /// </summary>
    public delegate void FileCopyProgressChangeDelegate(double percentage, ref bool cancel);

    /// <summary>
    /// Raised once when the whole file has been written to the drive.
    /// </summary>
    public delegate void FileCopyCompleteDelegate();

    /// <summary>
    /// A USB mass storage device (a drive) that a file can be copied to.
    /// </summary>
    public interface IMassStorageDevice
    {
        event FileCopyProgressChangeDelegate OnFileCopyProgressChanged;

        event FileCopyCompleteDelegate OnFileCopyComplete;

        /// <summary>
        /// The root folder of the drive.
        /// </summary>
        string RootDirectory { get; }

        /// <summary>
        /// Starts copying the file to the root of the drive under the given name and returns at
        /// once; progress and completion are reported through the events.
        /// </summary>
        void CopyToDrive(string sourceFilePath, string destinationFileName);
    }
}
