namespace CytaDor.DeviceApis.Bluetooth.Le
{
    /// <summary>
    /// A device that was seen but could not be created, with what is known of why.
    /// </summary>
    public class DeviceDiscoveryError
    {
        public DeviceDiscoveryError(string deviceId, string deviceName, string details)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            Details = details;
        }

        public string DeviceId { get; }

        public string DeviceName { get; }

        public string Details { get; }

        public override string ToString() => $"{DeviceName} ({DeviceId}): {Details}";
    }
}
