using System;

namespace CytaDor.DeviceApis.DeviceAbstractions.Queries
{
    /// <summary>
    /// Values of System.Devices.Aep.ProtocolId, the protocol through which an association endpoint
    /// was found.
    /// </summary>
    public static class AepProtocol
    {
        public static readonly Guid BluetoothClassic = new Guid("e0cbf06c-cd8b-4647-bb8a-263b43f0f974");

        public static readonly Guid BluetoothLe = new Guid("bb7bb05e-5972-42b5-94fc-76eaa7084d49");
    }
}
