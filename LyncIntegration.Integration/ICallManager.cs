/*
 * Contract for a component that takes headset line, idle-busy and jack events, holds presence and
 * call-transfer switches, and sets a busy light.
 */
using ValmeRen;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    interface ICallManager
    {
        bool SetPresenceEnabled { get; set; }

        bool IntelligentCallTransfer { get; set; }

        bool IsDeviceBusy { get; }

        bool IsDeviceIdleBusy { get; }

        void SetSoftphone(ISoftphone softphone);

        void SetHeadset(ITelephonyDevice headset);

        bool IsActiveDevice(string name);

        bool IsSoftphoneAvailable();

        /// <summary>
        /// The FromHeadset methods are where headset state changes come in.
        /// </summary>
        void FromHeadsetLineBusyChanged(bool lineBusy);

        void FromHeadsetIdleBusyChanged(bool idleBusy);

        void FromHeadsetJackConnected(bool connected);

        void SetBusyLight(bool state);
    }
}
