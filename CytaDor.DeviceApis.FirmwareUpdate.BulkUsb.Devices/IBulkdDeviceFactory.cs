using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Devices
{
    internal interface IBulkdDeviceFactory
    {
        /// <summary>
        /// Opens the WinUSB interface of the Fenlario device with this normal-mode product id and
        /// serial number; transfer progress goes to progressReporter.
        /// </summary>
        IBulkDevice Create(int productId, string serialNumber, IStageProgressReporter progressReporter);
    }
}
