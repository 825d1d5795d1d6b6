using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Raises the reply and event packets received from the device.
    /// </summary>
    public interface IGnProtocolListener
    {
        event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;

        event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolReplyPacketReceived;
    }
}
