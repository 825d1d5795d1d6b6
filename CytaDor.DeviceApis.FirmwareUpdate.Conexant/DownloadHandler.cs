/*
 * Wraps one blocking vendor download call in a task and binds it to the vendor id, product id and
 * serial number given at creation; the serial number may be null for a device in recovery.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Downloads one image to one device through the vendor API, off the caller's thread.
    /// </summary>
    public class DownloadHandler
    {
        private readonly ConexantFwUpdateApi api;
        private readonly int vendorId;
        private readonly int productId;
        private readonly string serialNumber;

        public DownloadHandler(ConexantFwUpdateApi api, int vendorId, int productId, string serialNumber)
        {
            this.api = api;
            this.vendorId = vendorId;
            this.productId = productId;
            this.serialNumber = serialNumber;
        }

        public Task<ConexantResult> DownloadAsync(byte[] image, Action<int> progress)
        {
            // Progress goes through a lambda so that a null callback is skipped instead of
            // invoked.
            return Task.Run(() => api.Download(vendorId, productId, serialNumber, image, percent => progress?.Invoke(percent)));
        }
    }
}
