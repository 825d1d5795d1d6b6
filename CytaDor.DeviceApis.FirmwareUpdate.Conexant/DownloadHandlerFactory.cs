namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    /// <summary>
    /// Creates the download handler for a device, sharing the one vendor API instance.
    /// </summary>
    public class DownloadHandlerFactory
    {
        private readonly ConexantFwUpdateApi api;

        public DownloadHandlerFactory(ConexantFwUpdateApi api)
        {
            this.api = api;
        }

        public DownloadHandler Create(int vendorId, int productId, string serialNumber)
        {
            return new DownloadHandler(api, vendorId, productId, serialNumber);
        }
    }
}
