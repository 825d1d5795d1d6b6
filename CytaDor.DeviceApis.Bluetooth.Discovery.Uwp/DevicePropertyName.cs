/*
 * Windows device property keys; CreationProperties lists the ones requested when the hub's watcher
 * is created.
 */
namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public static class DevicePropertyName
    {
        /// <summary>
        /// Referencing the const fields declared below is safe because consts are compile-time
        /// values, not subject to static initialization order.
        /// </summary>
        public static readonly string[] CreationProperties = new[]
        {
            DeviceAddress, IsConnected, VendorId, ProductId
        };

        public const string VendorId = "System.DeviceInterface.Bluetooth.VendorId";
        public const string ProductId = "System.DeviceInterface.Bluetooth.ProductId";
        public const string DeviceAddress = "System.Devices.Aep.DeviceAddress";
        public const string IsConnected = "System.Devices.Aep.IsConnected";
        public const string AepProtocolId = "System.Devices.Aep.ProtocolId";
        public const string DeviceObjectType = "System.Devices.DevObjectType";
        public const string BluetoothIssueInquiry= "System.Devices.Aep.Bluetooth.IssueInquiry";
        public const string IsPaired = "System.Devices.Aep.IsPaired";
    }
}
