/*
 * Signals that the checksum on the device did not match the local file.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    internal class FileCorruptedException : Exception
    {
        public FileCorruptedException() : base("File integrity check failed") {}
    }
}
