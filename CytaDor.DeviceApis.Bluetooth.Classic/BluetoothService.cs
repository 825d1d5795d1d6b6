/*
 * Defines Bluetooth service classes as Enumeration values keyed by their 128-bit UUID, each with a
 * readable name; four are predefined.
 */
using System;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    public class BluetoothService : Enumeration<Guid, BluetoothService>
    {
        public static readonly BluetoothService A2DPAudioSink = new BluetoothService(
                new Guid("0000110B-0000-1000-8000-00805F9B34FB"),
                "Advanced Audio Distribution Profile (A2DP) Sink");

        public static readonly BluetoothService HandsFreeProfile = new BluetoothService(
                new Guid("{0000111E-0000-1000-8000-00805F9B34FB}"),
                "Hands-Free Profile (HFP)");

        public static readonly BluetoothService HandsFreeProfileAudioGateway = new BluetoothService(
                new Guid("{0000111F-0000-1000-8000-00805F9B34FB}"),
                "Hands-Free Profile (HFP) Audio Gateway");

        /// <summary>
        /// BluetoothConnection always connects to this service, so every endpoint it builds carries
        /// this UUID.
        /// </summary>
        public static readonly BluetoothService SerialPortService = new BluetoothService(
                new Guid("{00001101-0000-1000-8000-00805F9B34FB}"),
                "Serial Port Service");

        /// <summary>
        /// The constructor is public, so callers can also create services beyond the four listed.
        /// </summary>
        public BluetoothService(Guid value, string name)
            : base(value, name)
        {
        }
    }
}
