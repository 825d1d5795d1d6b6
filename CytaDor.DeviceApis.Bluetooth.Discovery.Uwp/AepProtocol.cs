/*
 * Wraps the two protocol GUIDs from the device-abstraction queries as typed enumeration values
 * with display names, so hubs can build their watcher query by protocol and log its readable name.
 */
using System;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public class AepProtocol : Enumeration<Guid, AepProtocol>
    {
        private AepProtocol(Guid id, string name)
            : base(id, name)
        {
        }

        public static readonly AepProtocol BluetoothClassic =
            new AepProtocol(global::CytaDor.DeviceApis.DeviceAbstractions.Queries.AepProtocol.BluetoothClassic, "Bluetooth Classic");

        public static readonly AepProtocol BluetoothLe =
            new AepProtocol(global::CytaDor.DeviceApis.DeviceAbstractions.Queries.AepProtocol.BluetoothLe, "Bluetooth LE");
    }
}
