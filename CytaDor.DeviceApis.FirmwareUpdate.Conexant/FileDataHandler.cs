namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    using System.IO;

    /// <summary>
    /// Reads a firmware image file for the Conexant updater and checks it with the vendor API.
    /// </summary>
    public class FileDataHandler
    {
        private readonly ConexantFwUpdateApi api;

        public FileDataHandler(ConexantFwUpdateApi api)
        {
            this.api = api;
        }

        /// <summary>
        /// The file's bytes, or null when the file does not exist.
        /// </summary>
        public byte[] Read(string firmwareFile)
        {
            return File.Exists(firmwareFile) ? File.ReadAllBytes(firmwareFile) : null;
        }

        /// <summary>
        /// The version the image carries, or null when it is no valid Conexant image.
        /// </summary>
        public string GetVersion(byte[] image)
        {
            return api.GetImageVersion(image);
        }
    }
}
