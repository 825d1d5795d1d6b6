namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth
{
    /// <summary>
    /// The Bluetooth Classic hub of the composite hub: the active hub or its inactive placeholder.
    /// </summary>
    public interface IBluetoothClassicMatchingDeviceHub : IMatchingDeviceHub
    {
    }
}
