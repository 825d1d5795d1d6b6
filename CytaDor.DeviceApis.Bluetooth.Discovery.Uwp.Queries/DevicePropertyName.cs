using Names = CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.DevicePropertyName;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.Queries
{
    /// <summary>
    /// The property names of <see cref="Names"/> under their full system names, for use in
    /// queries.
    /// </summary>
    public static class DevicePropertyName
    {
        public const string System_Devices_DevObjectType = Names.DeviceObjectType;
        public const string System_Devices_Aep_ProtocolId = Names.AepProtocolId;
        public const string System_Devices_Aep_IsConnected = Names.IsConnected;
        public const string System_Devices_Aep_IsPaired = Names.IsPaired;
        public const string System_Devices_Aep_Bluetooth_IssueInquiry = Names.BluetoothIssueInquiry;
    }
}
