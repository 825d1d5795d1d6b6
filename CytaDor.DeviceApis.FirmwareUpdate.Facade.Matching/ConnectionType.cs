/*
 * Defines a closed set of connection kinds as Enumeration instances, each with a numeric id and a
 * display name. The constructor is private, so these four static fields are the only values that
 * exist.
 */
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public class ConnectionType : Enumeration
    {
        ConnectionType(int id, string name) : base(id, name)
        {
        }

        public static readonly ConnectionType Usb = new ConnectionType(1, "USB");
        public static readonly ConnectionType Dongle = new ConnectionType(2, "Dongle");
        public static readonly ConnectionType BluetoothClassic = new ConnectionType(3, "Bluetooth Classic");
        public static readonly ConnectionType BluetoothLe = new ConnectionType(4, "Bluetooth LE");
    }
}
