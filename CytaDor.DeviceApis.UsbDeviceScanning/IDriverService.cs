namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Reports whether a device is being held back only by a driver install that is still running.
    /// </summary>
    public interface IDriverService
    {
        /// <returns>True if a device can be connected, but isn't because a driver is currently being installed.</returns>
        bool IsDriverInstallationInProgress();
    }
}
