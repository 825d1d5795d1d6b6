/*
 * Contract for a softphone link: connect, disconnect, check a device by name, set presence from
 * call, availability or idle-busy state, and react to jack changes.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    internal interface ISoftphone
    {
        void Connect();

        void Disconnect();

        bool IsActiveDevice(string name);

        void UpdatePresence(bool inActiveCall);

        void UpdatePresenceBasedOnSoftphoneAvailability();

        void UpdatePresenceForIdleBusy(bool idleBusy);

        void JackDisconnected();

        void JackConnected();
    }
}
