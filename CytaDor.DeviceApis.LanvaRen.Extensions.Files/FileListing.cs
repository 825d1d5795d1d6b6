/*
 * Carries the file count from the first directory-listing read of a device.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
    public class FileListing
    {
        public int NumberOfFiles { get;  }

        public FileListing(int numberOfFiles)
        {
            NumberOfFiles = numberOfFiles;
        }
    }
}
