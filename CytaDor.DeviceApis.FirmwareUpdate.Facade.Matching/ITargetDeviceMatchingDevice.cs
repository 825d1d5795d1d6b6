namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    /// <summary>
    /// Represents an object that interfaces with a device,
    /// but may control other devices besides the device itself.
    /// </summary>
    public interface ITargetDeviceMatchingDevice
    {
        /// <summary>
        /// The device this device controls, if other than itself.
        /// </summary>
        IFwuDevice TargetDevice { get; }
    }
}
