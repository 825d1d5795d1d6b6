using static CytaDor.DeviceApis.DeviceAbstractions.Queries.Aqs;
using static CytaDor.DeviceApis.DeviceAbstractions.Queries.IAqsExpressionExtensions;
using static CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.Queries.DevicePropertyName;
using CytaDor.DeviceApis.DeviceAbstractions.Queries;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Bluetooth;
using CytaDor.DeviceApis.ModelBase;
using System.Linq;
using Windows.Devices.Bluetooth.Advertisement;
using CytaDor.DeviceApis.Bluetooth;
using Windows.Foundation;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.Queries
{
    /// <summary>
    /// Builds AQS filters for DeviceInformation queries; it only composes expressions and runs
    /// nothing.
    /// </summary>
    public static class DeviceQuery
    {
        /// <summary>
        /// Query for all Bluetooth devices associated to a specific Aep protocol.
        /// The query should return paired and connected devices and pairable devices.
        /// 
        /// Note: 
        /// An LE ASP only supports enumeration through the normal one over the wire
        /// method because without a proper pairing and connection, we cannot get
        /// property store information from SDP records which gives us the back channel.
        /// Additionally, SPP over LE doesn't seem to be supported...
        /// This query does not support devices such as the EWTB204, which has a normal
        /// one over the wire Bluetooth device and a BluetoothLE device and a 
        /// BTHLEDEVICE device.which aren't supported by UWP.
        /// </summary>
        public static IAqsExpression PairedAndConnectedBluetoothDevices(AepProtocol aepProtocol)
        {
            // Restricts to association endpoints of the given protocol, then requires both groups:
            // connected or not inquiry-based, and paired or not inquiry-based.
            return WhereEquals(System_Devices_DevObjectType, DeviceObjectType.AssociationEndpoint)
                   .AndEquals(System_Devices_Aep_ProtocolId, aepProtocol.Id) // All Bluetooth devices
                   .And(WhereEquals(System_Devices_Aep_IsConnected, true)   // Paired and connected
                       .OrEquals(System_Devices_Aep_Bluetooth_IssueInquiry, false)) // OR Paired and not connected
                   .And(WhereEquals(System_Devices_Aep_IsPaired, true) // AND Paired
                       .OrEquals(System_Devices_Aep_Bluetooth_IssueInquiry, false)); // OR Pairable
        }
    }
}
